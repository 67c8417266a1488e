using System.Collections.Generic;

namespace WELVAVEX.Common.WMI.Common
{    
    /// <summary>
    /// Plain data. Nothing here checks or normalises the paths.
    /// </summary>
    public class WmiFileToCopy
    {
        /// <summary>
        /// Publisher 
        /// </summary>
        public string Publisher { get; set; }
        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Source Folder path
        /// </summary>
        public string SourceFolder { get; set; }
        /// <summary>
        /// Destination Folder path
        /// </summary>
        public string DestinationFolder { get; set; }
        /// <summary>
        /// File name
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Whether to overwrite an existing file if there is one
        /// </summary>
        public bool Overwrite { get; set; }
        /// <summary>
        /// Whether to cleanup destination folder after execution
        /// </summary>
        public bool CleanUp { get; set; }
    }

    public class WmiFilesToCopy
    {
        /// <summary>
        /// The setter is private, so the list itself can't be replaced, but its contents can still
        /// be changed. Entries keep the order they were added in.
        /// </summary>
        public List<WmiFileToCopy> Files { get; private set; }

        public WmiFilesToCopy()
        {
            Files = new List<WmiFileToCopy>();
        }
        /// <summary>
        /// Add a file to copy operation
        /// </summary>
        /// <param name="publisher"></param>
        /// <param name="description">Description</param>
        /// <param name="sourceFolder">Source folder path</param>
        /// <param name="destinationFolder">Folder path where to copy the file</param>
        /// <param name="fileName">File name</param>
        /// <param name="overwrite">Whether to overwrite existing file if there is one</param>
        /// <param name="cleanup">Whether to cleanup destination folder after execution</param>
        public void Add(string publisher, string description, string sourceFolder, string destinationFolder, string fileName, bool overwrite, bool cleanup)
        {
            var file = new WmiFileToCopy()
            {
                Publisher = publisher,
                Description = description,
                SourceFolder = sourceFolder,
                DestinationFolder = destinationFolder,
                FileName = fileName,
                Overwrite = overwrite,
                CleanUp = cleanup
            };
            Files.Add(file);
        }
    }
}
