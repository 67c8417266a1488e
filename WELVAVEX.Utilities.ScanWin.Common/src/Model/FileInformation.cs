using System;
using System.Collections.Generic;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class FileDecodedContents
    {
        public string Product { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        public string Serial { get; set; }
        public string Type { get; set; }
        public string ProductCode { get; set; }
        public string BundleCode { get; set; }
        public string DecodedContentType { get; set; }
        public override string ToString()
        {
            return Product + "," + Version + "," + Description + "," + Serial + "," + Type + "," + ProductCode + "," + BundleCode + "," + DecodedContentType;
        }
    }

    public class FileInformation
    {
        public string Publisher { get; set; }
        public string Description { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public DateTime DateFound { get; set; }
        public object FileContents { get; set; }
        public List<FileDecodedContents> DecodedContents { get; set; }
        public FileInformation()
        {
            DecodedContents = new List<FileDecodedContents>();
        }
        public string GetFullPath()
        {
            // FilePath is a folder of the scanned (Windows) computer, with or without its closing backslash
            if (string.IsNullOrEmpty(FilePath) || FilePath.EndsWith("\\"))
                return (FilePath ?? string.Empty) + FileName;
            return FilePath + "\\" + FileName;
        }
        public bool HasFileContents
        {
            get
            {
                if (FileContents is string text)
                    return text.Length > 0;
                if (FileContents is byte[] bytes)
                    return bytes.Length > 0;
                return FileContents != null;
            }
        }
    }
}
