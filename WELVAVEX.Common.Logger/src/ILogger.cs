using WELVAVEX.Common.Logger.Enums;

namespace WELVAVEX.Common.Logger
{
    public interface ILogger
    {
        /// <summary>
        /// Writes a message where logTo says and keeps it for the NFO files
        /// </summary>
        void LogMessage(LogTo logTo, MessageLevel level, string source, string message);

        /// <summary>
        /// Records a statistic of the run (a name and its value) for the NFO files
        /// </summary>
        void LogStatistic(string name, string value);

        /// <summary>
        /// Saves the statistics and messages as machine readable NFO (MRNFO) XML
        /// </summary>
        void Save(string path);

        /// <summary>
        /// Saves the statistics, then the messages, as NFO text
        /// </summary>
        void SaveAsText(string path);
    }
}
