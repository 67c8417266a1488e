using System;
using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.Common.WMI.Common
{    
    public class DecodedContents
    {
        public string ProductCode { get; set; }
        public string Product { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        public string Serial { get; set; }
        public string Type { get; set; }
        public string BundleCode { get; set; }
        public string DecodedContentType { get; set; }
    }
    public class WmiFile
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Publisher as identified in a WmiFileToFind item passed in to find this file
        /// </summary>
        public string Publisher { get; set; }
        /// <summary>
        /// Description as identified in a WmiFileToFind item passed in to find this file
        /// </summary>
        public string Description { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// Whether to collect this file found
        /// </summary>
        public bool Collect { get; set; }
        /// <summary>
        /// Whether to delete after collection
        /// </summary>
        public bool Delete { get; set; }
        /// <summary>
        /// Whether to clear file contents after collection and decoding
        /// </summary>
        public bool ClearContentsAfterDecoding { get; set; }
        /// <summary>
        /// Whether to decode and how
        /// </summary>
        public Enums.FileDecode Decode { get; set; }
        /// <summary>
        /// Date when this file was found
        /// </summary>
        public DateTime DateFound { get; set; }
        /// <summary>
        /// File contents
        /// </summary>
        public object FileContents { get; set; }
        public List<DecodedContents> DecodedContents { get; set; }
        public string FullPath()
        {
            return FilePath + FileName;
        }
        public WmiFile()
        {
            Id = Guid.Empty;
            Publisher = string.Empty;
            Description = string.Empty;
            FileName = string.Empty;
            FilePath = string.Empty;
            Collect = false;
            Delete = false;
            ClearContentsAfterDecoding = false;
            Decode = Enums.FileDecode.None;
            DateFound = DateTime.MinValue;
            FileContents = null;
            DecodedContents = new List<DecodedContents>();    
        }
        public WmiFile(Guid id,
            string publisher,
            string description,
            string path,
            string fileName,            
            bool collect,
            bool delete,
            Enums.FileDecode decode,
            bool clearContentsAfterDecoding = false)
        {
            Id = id;
            Publisher = publisher;
            Description = description;
            FilePath = path;
            FileName = fileName;
            Collect = collect;
            Delete = delete;
            ClearContentsAfterDecoding = clearContentsAfterDecoding;
            Decode = decode;
            DateFound = DateTime.Now;
            FileContents = null;
            DecodedContents = new List<DecodedContents>();            
        }
    }

    public class WmiFiles
    {
        public List<WmiFile> Files { get; set; }
        public WmiFiles()
        {
            Files = new List<WmiFile>();
        }
        public void Add(Guid id,
            string publisher,
            string description,
            string fileNameAndPath,            
            bool collect,
            bool delete,
            Enums.FileDecode decode,
            bool clearContentsAfterDecoding = false)
        {
            var path = System.IO.Path.GetDirectoryName(fileNameAndPath) + "\\";
            var file = System.IO.Path.GetFileName(fileNameAndPath);
            var wmiFile = new WmiFile(id, publisher, description, path, file, collect, delete, decode, clearContentsAfterDecoding);
            Files.Add(wmiFile);
        }

        public bool FoundAllMandatoryFiles(WmiFilesToFind filesToFind)
        {
            var mandatoryFiles = filesToFind.Files.Where(f => f.Mandatory);
            if (!mandatoryFiles.Any())
            {
                return true;
            }

            if (!Files.Any())
            {
                return false;
            }

            foreach (var mandatoryFile in mandatoryFiles)
            {
                if (!Files.Exists(x => x.Id == mandatoryFile.Id))
                {
                    return false;
                }
            }

            return true;
        }

        public List<WmiFile> FoundMandatoryFiles(WmiFilesToFind filesToFind)
        {
            var result = new List<WmiFile>();

            var mandatoryFiles = filesToFind.Files.Where(f => f.Mandatory);
            if (!mandatoryFiles.Any() || !Files.Any())
            {
                return result;
            }

            foreach (var mandatoryFile in mandatoryFiles)
            {
                var found =  Files.Where(x => x.Id == mandatoryFile.Id);
                result.AddRange(found);
            }

            return result;
        }

        public List<WmiFileToFind> NotFoundMandatoryFiles(WmiFilesToFind filesToFind)
        {
            var result = new List<WmiFileToFind>();

            var mandatoryFiles = filesToFind.Files.Where(f => f.Mandatory);
            if (!mandatoryFiles.Any())
            {
                return result;
            }

            foreach (var mandatoryFile in mandatoryFiles)
            {
                if (!Files.Exists(x => x.Id == mandatoryFile.Id))
                {
                    result.Add(mandatoryFile);
                }
            }

            return result;
        }
    }
}
