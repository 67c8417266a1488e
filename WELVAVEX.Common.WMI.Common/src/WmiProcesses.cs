using System;
using System.Collections.Generic;

namespace WELVAVEX.Common.WMI.Common
{
    /// <summary>
    /// A process to start on a computer
    /// </summary>
    public class WmiProcess
    {
        public string Publisher { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Milliseconds to wait for the process
        /// </summary>
        public int WaitMs { get; set; }
        /// <summary>
        /// Command line to start
        /// </summary>
        public string Script { get; set; }
    }

    public class WmiProcesses
    {
        public List<WmiProcess> Processes { get; set; }
        public WmiProcesses()
        {
            Processes = new List<WmiProcess>();
        }
        public void Add(string publisher,
            string description,
            int waitMs,
            string script)
        {
            if (string.IsNullOrEmpty(script))
            {
                throw new ArgumentException("Script cannot be blank or null");
            }

            Processes.Add(new WmiProcess
            {
                Publisher = publisher,
                Description = description,
                WaitMs = waitMs,
                Script = script
            });
        }
    }
}
