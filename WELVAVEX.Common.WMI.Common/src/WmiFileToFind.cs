using System;
using System.Collections.Generic;

namespace WELVAVEX.Common.WMI.Common
{
    /// <summary>
    /// One file search entry. FullPath joins the parts with no separators of its own, so PathSpec
    /// must supply the leading and trailing backslashes.
    /// </summary>
    public class WmiFileToFind
    {
        /// <summary>
        /// A fresh Guid is made on every construction, so two entries with the same path are still
        /// distinct.
        /// </summary>
        public Guid Id { get; private set; }
        /// <summary>
        /// Publisher 
        /// </summary>
        public string Publisher { get; set; }        
        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// The drive letter to look for
        /// </summary>
        public string Drive { get; set; }
        /// <summary>
        /// The file path and sub path to look for
        /// </summary>
        public string PathSpec { get; set; }
        /// <summary>
        /// The file name to look for
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// The file extension to look for
        /// </summary>
        public string Extension { get; set; } // "ini", "dll" or "exe"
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
        /// Whether to recurse through sub folders
        /// </summary>
        public bool Recurse { get; set; }
        /// <summary>
        /// How many subfolders deep to recurse
        /// </summary>
        public ushort RecurseDepth { get; set; }
        /// <summary>
        /// Whether this file is mandatory or not
        /// </summary>
        public bool Mandatory { get; set; }
        /// <summary>
        /// Example: Drive "C:", PathSpec "\Tools\", FileName "app", Extension "exe" gives
        /// "C:\Tools\app.exe". An empty Extension adds no dot.
        /// </summary>
        public string FullPath()
        {
            return string.IsNullOrEmpty(Extension)
                ? Drive + PathSpec + FileName
                : Drive + PathSpec + FileName + "." + Extension;
        }
        public WmiFileToFind(string publisher,
            string description,
            string drive,
            string pathSpec,
            string fileName,
            string extension,
            bool collect,
            bool delete,
            Enums.FileDecode decode,
            bool clearContentsAfterDecoding = false)
        {
            Id = Guid.NewGuid();
            Publisher = publisher;
            Description = description;
            Drive = drive;
            PathSpec = pathSpec;
            FileName = fileName;
            Extension = extension;            
            Collect = collect;
            Delete = delete;
            ClearContentsAfterDecoding = clearContentsAfterDecoding;
            Decode = decode;
            // This overload never recurses and is never mandatory.
            Recurse = false;
            RecurseDepth = 0;
            Mandatory = false;
        }
        public WmiFileToFind(string publisher,
            string description,
            string drive,
            string pathSpec,
            string fileName,
            string extension,
            bool collect,
            bool delete,
            Enums.FileDecode decode,
            bool clearContentsAfterDecoding,
            bool recurse,
            ushort recurseDepth,
            bool mandatory = false)
        {
            Id = Guid.NewGuid();
            Publisher = publisher;
            Description = description;
            Drive = drive;
            PathSpec = pathSpec;
            FileName = fileName;
            Extension = extension;            
            Collect = collect;
            Delete = delete;
            ClearContentsAfterDecoding = clearContentsAfterDecoding;
            Decode = decode;
            Recurse = recurse;
            RecurseDepth = recurseDepth;
            Mandatory = mandatory;
        }
        /// <summary>
        /// Strings start empty rather than null, so FullPath returns "" instead of throwing.
        /// </summary>
        public WmiFileToFind()
        {
            Id = Guid.NewGuid();
            Publisher = string.Empty;
            Description = string.Empty;
            Drive = string.Empty;
            PathSpec = string.Empty;
            FileName = string.Empty;
            Extension = string.Empty;            
            Collect = false;
            Delete = false;
            ClearContentsAfterDecoding = false;
            Decode = Enums.FileDecode.None;
            Recurse = false;
            RecurseDepth = 0;
            Mandatory = false;
        }
    }

    public class WmiFilesToFind
    {
        public List<WmiFileToFind> Files { get; set; }
        public WmiFilesToFind()
        {
            Files = new List<WmiFileToFind>();
        }
        // in the query, need to use the subfolder path with double backslashes: e.g. "\\\\subfolder\\\\"
        public void Add(string publisher,
            string description,
            string drive,
            string pathSpec,
            string file,
            string extension,
            bool collect,
            bool delete,
            Enums.FileDecode decode,
            bool clearContentsAfterDecoding,
            bool recurse,
            ushort recurseDepth,
            bool mandatory)
        {
            // Only publisher, description and file are checked. Drive and extension may be null or
            // empty, and a null pathSpec throws at EndsWith.
            if (string.IsNullOrEmpty(publisher) || string.IsNullOrEmpty(description) || string.IsNullOrEmpty(file))
            {
                throw new ArgumentException("Parameters cannot be blank or null");
            }
            // Ensures PathSpec ends with a separator, since FullPath concatenates directly. For
            // example, "\Tools" becomes "\Tools\". A trailing "*" is left as is.
            if (!pathSpec.EndsWith("\\") && !pathSpec.EndsWith("*"))
            {
                pathSpec += "\\";
            }
            var fileToFind = new WmiFileToFind(publisher, description, drive, pathSpec, file, extension, collect, delete, decode, clearContentsAfterDecoding, recurse, recurseDepth, mandatory);
            Files.Add(fileToFind);            
        }
        // in the query, need to use the subfolder path with double backslashes: e.g. "\\\\subfolder\\\\"
        public void Add(string publisher,
            string description,
            string drive,
            string pathSpec,
            string file,
            string extension,
            bool collect,
            bool delete,
            Enums.FileDecode decode,
            bool clearContentsAfterDecoding,
            bool recurse,
            ushort recurseDepth)
        {
            // Same as above, with mandatory forced to false.
            Add(publisher, description, drive, pathSpec, file, extension, collect, delete, decode, clearContentsAfterDecoding, recurse, recurseDepth, false);
        }
        // non recursive or mandatory
        public void Add(string publisher,
            string description,
            string drive,
            string pathSpec,
            string fileName,
            string extension,
            bool collect,
            bool delete,
            Enums.FileDecode decode,
            bool clearContentsAfterDecoding = false)
        {
            // Non-recursive and not mandatory: recurse false, depth 0.
            Add(publisher, description, drive, pathSpec, fileName, extension, collect, delete, decode, clearContentsAfterDecoding, false, 0, false);
        }
        /// <summary>
        /// Splits a full path into the parts the other overloads expect.
        /// </summary>
        public void Add(string publisher,
            string description,
            string fullPath,
            bool collect,
            bool delete,
            Enums.FileDecode decode,
            bool clearContentsAfterDecoding,
            bool recurse,
            ushort recurseDepth,
            bool mandatory)
        {
            if (string.IsNullOrEmpty(publisher) || string.IsNullOrEmpty(description) || string.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentException("Parameters cannot be blank or null");
            }

            // A path with no colon anywhere is treated as relative and resolved against the
            // current working directory.
            if (!fullPath.Contains(":"))
            {
                fullPath = System.IO.Path.GetFullPath(fullPath);
            }
            
            // Assumes the path starts with a drive letter and colon, for example "C:".
            var drive = fullPath.Length > 2 ? fullPath.Substring(0, 2) : fullPath;
            var pathSpec = System.IO.Path.GetDirectoryName(fullPath);
            // Drops the drive from the directory. For example, "C:\Tools" becomes "\Tools"; the
            // inner Add then appends "\". A root file such as "C:\app.exe" gives "\".
            pathSpec = pathSpec.Substring(2, pathSpec.Length - 2);
            // Only the last extension is split off. For example, "a.tar.gz" gives name "a.tar" and
            // extension "gz".
            var fileName = System.IO.Path.GetFileNameWithoutExtension(fullPath);
            // A path with no extension gives "", so FullPath adds no dot.
            var extension = System.IO.Path.GetExtension(fullPath)?.TrimStart(new char[] { '.' });

            Add(publisher, 
                description, 
                drive, 
                pathSpec, 
                fileName, 
                extension, 
                collect, 
                delete, 
                decode, 
                clearContentsAfterDecoding, 
                recurse, 
                recurseDepth,
                mandatory);
        }
        public void Add(string publisher,
            string description,
            string fullPath,
            bool collect,
            bool delete,
            Enums.FileDecode decode,
            bool clearContentsAfterDecoding,
            bool recurse,
            ushort recurseDepth)
        {
            // Forwards with mandatory set to false.
            Add(publisher, description, fullPath, collect, delete, decode, clearContentsAfterDecoding, recurse, recurseDepth, false);
        }
        public void Add(string publisher,
            string description,
            string fullPath,
            bool collect,
            bool delete,
            Enums.FileDecode decode,
            bool clearContentsAfterDecoding = false)
        {
            // Non-recursive and not mandatory.
            Add(publisher, description, fullPath, collect, delete, decode, clearContentsAfterDecoding, false, 0, false);
        }
    }
}
