using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WELVAVEX.Common.WMI.Common
{
    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class Package
    {
        /// <summary>
        /// Files to find, collect and decode
        /// </summary>
        [XmlElement("File")]
        public List<PackageFileToFind> Files { get; set; }

        /// <summary>
        /// Process to run on the computer before the files are found
        /// </summary>
        [XmlElement("Process")]
        public PackageProcessToRun Process { get; set; }

        /// <summary>
        /// Files to copy from beside the program to the computer before the process runs
        /// </summary>
        [XmlElement("CopyFile")]
        public List<PackageFileToCopy> CopyFiles { get; set; }

        [XmlAttribute()]
        public string Name { get; set; }

        public Package()
        {
            Files = new List<PackageFileToFind>();
            CopyFiles = new List<PackageFileToCopy>();
        }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class PackageFileToFind
    {
        /// <summary>
        /// Folder path, with its drive, e.g. C:\ProgramData\Autodesk\
        /// </summary>
        [XmlAttribute()]
        public string Path { get; set; }

        /// <summary>
        /// File name without extension, can use * and ? wildcards
        /// </summary>
        [XmlAttribute()]
        public string FileName { get; set; }

        [XmlAttribute()]
        public string Extension { get; set; }

        [XmlAttribute()]
        public bool Collect { get; set; }

        [XmlAttribute()]
        public bool Delete { get; set; }

        /// <summary>
        /// Name of a FileDecode member
        /// </summary>
        [XmlAttribute()]
        public string Decode { get; set; }

        [XmlAttribute()]
        public bool ClearContentsAfterDecoding { get; set; }

        [XmlAttribute()]
        public bool Recurse { get; set; }

        [XmlAttribute()]
        public ushort RecurseDepth { get; set; }

        [XmlAttribute()]
        public bool Mandatory { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class PackageProcessToRun
    {
        /// <summary>
        /// Command line to start on the computer
        /// </summary>
        [XmlAttribute()]
        public string Script { get; set; }

        /// <summary>
        /// Milliseconds to wait for the process before looking for files
        /// </summary>
        [XmlAttribute()]
        public int WaitMs { get; set; }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    public class PackageFileToCopy
    {
        /// <summary>
        /// Destination folder on the computer
        /// </summary>
        [XmlAttribute()]
        public string Path { get; set; }

        /// <summary>
        /// File name, found beside the program
        /// </summary>
        [XmlAttribute()]
        public string FileName { get; set; }

        [XmlAttribute()]
        public bool Overwrite { get; set; }

        [XmlAttribute()]
        public bool CleanUp { get; set; }
    }
}
