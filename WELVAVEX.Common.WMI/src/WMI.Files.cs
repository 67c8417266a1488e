using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using WELVAVEX.Common.Prefetch;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Common.WMI.Common.Enums;
using WELVAVEX.Common.WMI.WmiDecoder;

namespace WELVAVEX.Common.WMI
{
    /// <summary>
    /// Files of the computer: found with CIM_DataFile, read and written over the admin share (\\HOST\C$).
    /// Paths of the computer are Windows paths whatever this program runs on: they are handled as strings.
    /// </summary>
    public partial class WMI
    {
        #region Fields

        private readonly IDecoder _decoder = new WmiDecoder.Decoder();

        #endregion

        #region Find Files

        public WmiFiles FindFiles(WmiFilesToFind filesToFind)
        {
            return FindFiles(filesToFind, FindFilesMethod.WMI);
        }

        /// <summary>
        /// Finds, collects, decodes and deletes files (see FindFiles_WMI)
        /// </summary>
        public WmiFiles FindFiles(WmiFilesToFind filesToFind, FindFilesMethod findFilesMethod)
        {
            if (findFilesMethod == FindFilesMethod.SMB)
            {
                AddLog(WmiLogLevel.Warning, nameof(FindFiles), "Finding files over SMB is not supported, searching with WMI (CIM_DataFile)");
            }

            return FindFiles_WMI(filesToFind);
        }

        /// <summary>
        /// Finds each file to find with CIM_DataFile (drive, path, name and extension; * as a wildcard; sub folders to
        /// RecurseDepth through Win32_Directory, every level when it is 0). The files of a publisher's package
        /// (Publisher and Description) are left out when one of its mandatory files is not found. For each file found:
        /// its contents are read over the admin share when it is collected or decoded, decoded, and the file
        /// deleted from the computer when Delete is set.
        /// </summary>
        public WmiFiles FindFiles_WMI(WmiFilesToFind filesToFind)
        {
            var result = new WmiFiles();
            if (filesToFind == null || !filesToFind.Files.Any())
            {
                return result;
            }

            var found = new List<KeyValuePair<WmiFileToFind, ManagementObject>>();
            foreach (var fileToFind in filesToFind.Files)
            {
                try
                {
                    var names = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                    foreach (var folder in GetFolders(fileToFind))
                    {
                        foreach (var dataFile in Query(WmiStringConsts.ROOTCIMV2, GetDataFileQuery(folder, fileToFind)))
                        {
                            if (names.Add(dataFile["Name"] as string))
                            {
                                found.Add(new KeyValuePair<WmiFileToFind, ManagementObject>(fileToFind, dataFile));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    AddLog(WmiLogLevel.Error, nameof(FindFiles_WMI), $"Error finding {fileToFind.FullPath()}: {ex.Message}");
                }
            }

            var missing = filesToFind.Files.Where(x => x.Mandatory && !found.Exists(f => f.Key == x)).ToList();
            foreach (var fileToFind in missing)
            {
                AddLog(WmiLogLevel.Information, nameof(FindFiles_WMI), $"{fileToFind.Publisher} {fileToFind.Description}: mandatory file {fileToFind.FullPath()} not found");
            }

            foreach (var item in found.Where(x => !missing.Exists(m => m.Publisher == x.Key.Publisher && m.Description == x.Key.Description)))
            {
                result.Files.Add(GetFile(item.Key, item.Value));
            }

            return result;
        }

        private WmiFile GetFile(WmiFileToFind fileToFind, ManagementObject dataFile)
        {
            var name = (string)dataFile["Name"];
            var slash = name.LastIndexOf('\\');
            var wmiFile = new WmiFile(fileToFind.Id,
                fileToFind.Publisher,
                fileToFind.Description,
                name.Substring(0, slash + 1),
                name.Substring(slash + 1),
                fileToFind.Collect,
                fileToFind.Delete,
                fileToFind.Decode,
                fileToFind.ClearContentsAfterDecoding);

            if (fileToFind.Collect || fileToFind.Decode != FileDecode.None)
            {
                try
                {
                    wmiFile.FileContents = GetFileContents(ReadFile(name));
                    _decoder.DecodeFile(wmiFile);
                    if (!fileToFind.Collect)
                    {
                        wmiFile.FileContents = null;
                    }
                }
                catch (Exception ex)
                {
                    AddLog(WmiLogLevel.Warning, nameof(FindFiles_WMI), $"Unable to read {name}: {ex.Message}");
                }
            }

            if (fileToFind.Delete)
            {
                try
                {
                    var returnValue = Convert.ToUInt32(dataFile.InvokeMethod("Delete", null, null)["ReturnValue"]);
                    if (returnValue != 0)
                    {
                        AddLog(WmiLogLevel.Warning, nameof(FindFiles_WMI), $"Unable to delete {name}: return value {returnValue}");
                    }
                }
                catch (Exception ex)
                {
                    AddLog(WmiLogLevel.Warning, nameof(FindFiles_WMI), $"Unable to delete {name}: {ex.Message}");
                }
            }

            return wmiFile;
        }

        /// <summary>
        /// The folders to search, as drive ("c:", or null for every drive) and path ("\folder\", may hold *):
        /// the file's own folder and, when it recurses, its sub folders to RecurseDepth levels
        /// </summary>
        private List<KeyValuePair<string, string>> GetFolders(WmiFileToFind fileToFind)
        {
            var drive = string.IsNullOrEmpty(fileToFind.Drive)
                ? null
                : fileToFind.Drive.Substring(0, 1).ToLowerInvariant() + ":";
            var path = (fileToFind.PathSpec ?? string.Empty).Replace('/', '\\');
            if (!path.StartsWith("\\"))
            {
                path = "\\" + path;
            }

            if (!path.EndsWith("\\") && !path.EndsWith("*"))
            {
                path += "\\";
            }

            var folders = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(drive, path) };
            if (!fileToFind.Recurse)
            {
                return folders;
            }

            var level = folders.ToList();
            for (var depth = 1; level.Any() && (fileToFind.RecurseDepth == 0 || depth <= fileToFind.RecurseDepth); depth++)
            {
                var next = new List<KeyValuePair<string, string>>();
                foreach (var folder in level)
                {
                    var query = $"Select Name from {WmiStringConsts.WIN32_DIRECTORY} where {GetCondition("Path", folder.Value)}";
                    if (folder.Key != null)
                    {
                        query += $" and {GetCondition("Drive", folder.Key)}";
                    }

                    foreach (var directory in Query(WmiStringConsts.ROOTCIMV2, query))
                    {
                        // "c:\program files\autodesk" -> c: and \program files\autodesk\
                        var name = (string)directory["Name"];
                        var subFolder = new KeyValuePair<string, string>(name.Substring(0, 2).ToLowerInvariant(), name.Substring(2) + "\\");
                        if (!folders.Exists(x => x.Key == subFolder.Key && subFolder.Value.Equals(x.Value, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            folders.Add(subFolder);
                            next.Add(subFolder);
                        }
                    }
                }

                level = next;
            }

            return folders;
        }

        /// <summary>
        /// CIM_DataFile query of a folder for a file name and extension; a name without an extension given
        /// is split at its last dot, "*" or "*.*" is every file
        /// </summary>
        private static string GetDataFileQuery(KeyValuePair<string, string> folder, WmiFileToFind fileToFind)
        {
            var query = $"Select Name from CIM_DataFile where {GetCondition("Path", folder.Value)}";
            if (folder.Key != null)
            {
                query += $" and {GetCondition("Drive", folder.Key)}";
            }

            var fileName = string.IsNullOrEmpty(fileToFind.Extension)
                ? fileToFind.FileName ?? string.Empty
                : fileToFind.FileName + "." + fileToFind.Extension;
            if (fileName.Length == 0 || fileName == "*" || fileName == "*.*")
            {
                return query;
            }

            var dot = fileName.LastIndexOf('.');
            var name = dot < 0 ? fileName : fileName.Substring(0, dot);
            if (name != "*")
            {
                query += $" and {GetCondition("FileName", name)}";
            }

            if (dot >= 0 && fileName.Substring(dot + 1) != "*")
            {
                query += $" and {GetCondition("Extension", fileName.Substring(dot + 1))}";
            }
            else if (dot < 0 && !fileName.EndsWith("*"))
            {
                query += " and Extension = ''";
            }

            return query;
        }

        /// <summary>
        /// property = 'value', or property LIKE 'value' when it holds * (WQL's %; its own wildcards escaped)
        /// </summary>
        private static string GetCondition(string property, string value)
        {
            if (!value.Contains("*"))
            {
                return $"{property} = '{EscapeWql(value)}'";
            }

            var like = new StringBuilder();
            foreach (var c in value)
            {
                if (c == '*')
                {
                    like.Append('%');
                }
                else if (c == '%' || c == '_' || c == '[')
                {
                    like.Append('[').Append(c).Append(']');
                }
                else
                {
                    like.Append(c);
                }
            }

            return $"{property} like '{EscapeWql(like.ToString())}'";
        }

        #endregion

        #region Admin Share

        /// <summary>
        /// Where a path of the computer is read and written from here: the local path on this computer,
        /// else the admin share of the name connected with (C:\x -> \\HOST\C$\x)
        /// </summary>
        private string GetSharePath(string localPath)
        {
            return IsLocalComputer ? localPath : localPath.LocalPathToUncPath(_connectedName);
        }

        private byte[] ReadFile(string localPath)
        {
            return File.ReadAllBytes(GetSharePath(localPath));
        }

        /// <summary>
        /// Text (with a byte order mark, or without NUL characters) as a string, UTF-8 or else Latin-1;
        /// other files as their bytes
        /// </summary>
        private static object GetFileContents(byte[] bytes)
        {
            var byteOrderMark = (bytes.Length >= 2 && (bytes[0] == 0xFF && bytes[1] == 0xFE || bytes[0] == 0xFE && bytes[1] == 0xFF))
                                || (bytes.Length >= 3 && bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF);
            if (!byteOrderMark && Array.IndexOf(bytes, (byte)0) >= 0)
            {
                return bytes;
            }

            try
            {
                using (var reader = new StreamReader(new MemoryStream(bytes), new UTF8Encoding(false, true), true))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (DecoderFallbackException)
            {
                return Encoding.Latin1.GetString(bytes);
            }
        }

        private static string CombinePath(string folder, string fileName)
        {
            return string.IsNullOrEmpty(folder) ? fileName : folder.TrimEnd('\\') + "\\" + fileName;
        }

        /// <summary>
        /// Copies files from this computer (SourceFolder) to the computer (DestinationFolder) over the admin share;
        /// a file already there is kept unless Overwrite is set
        /// </summary>
        /// <returns>Whether every file is there</returns>
        public bool CopyFiles(WmiFilesToCopy filesToCopy)
        {
            var copied = true;

            foreach (var fileToCopy in filesToCopy.Files)
            {
                var source = Path.Combine(fileToCopy.SourceFolder ?? string.Empty, fileToCopy.FileName);
                var destination = GetSharePath(CombinePath(fileToCopy.DestinationFolder, fileToCopy.FileName));

                try
                {
                    if (File.Exists(destination) && !fileToCopy.Overwrite)
                    {
                        continue;
                    }

                    try
                    {
                        File.Copy(source, destination, true);
                    }
                    catch (DirectoryNotFoundException)
                    {
                        Directory.CreateDirectory(GetSharePath(fileToCopy.DestinationFolder.TrimEnd('\\')));
                        File.Copy(source, destination, true);
                    }
                }
                catch (Exception ex)
                {
                    copied = false;
                    AddLog(WmiLogLevel.Error, nameof(CopyFiles), $"{fileToCopy.Publisher} {fileToCopy.Description}: unable to copy {source} to {destination}: {ex.Message}");
                }
            }

            return copied;
        }

        /// <summary>
        /// Deletes the copied files whose CleanUp is set from the computer
        /// </summary>
        public void DeleteCopiedFiles(WmiFilesToCopy filesToCopy)
        {
            foreach (var fileToCopy in filesToCopy.Files.Where(x => x.CleanUp))
            {
                var destination = GetSharePath(CombinePath(fileToCopy.DestinationFolder, fileToCopy.FileName));

                try
                {
                    File.Delete(destination);
                }
                catch (Exception ex)
                {
                    AddLog(WmiLogLevel.Warning, nameof(DeleteCopiedFiles), $"{fileToCopy.Publisher} {fileToCopy.Description}: unable to delete {destination}: {ex.Message}");
                }
            }
        }

        #endregion

        #region Prefetch

        /// <summary>
        /// Every prefetch file (C:\Windows\Prefetch\*.pf) read over the admin share, with the details of its
        /// executable's CIM_DataFile (FilePath becomes its drive path); an executable that is gone gives FileExists false
        /// </summary>
        public List<PrefetchFile> GetPrefetchFiles()
        {
            var prefetchFiles = new List<PrefetchFile>();

            var files = GetWmiProperties(@"Select Name from CIM_DataFile where Drive = 'c:' and Path = '\\windows\\prefetch\\' and Extension = 'pf'");
            foreach (var name in files.Properties.Select(x => x.GetStringValue("Name")).Where(x => x != null))
            {
                PrefetchFile prefetchFile;
                try
                {
                    prefetchFile = PrefetchReader.Read(name.Substring(name.LastIndexOf('\\') + 1), ReadFile(name));
                }
                catch (Exception ex)
                {
                    AddLog(WmiLogLevel.Warning, nameof(GetPrefetchFiles), $"Unable to read {name}: {ex.Message}");
                    continue;
                }

                AddExecutableDetails(prefetchFile);
                prefetchFiles.Add(prefetchFile);
            }

            return prefetchFiles;
        }

        private void AddExecutableDetails(PrefetchFile prefetchFile)
        {
            if (string.IsNullOrEmpty(prefetchFile.FilePath))
            {
                return;
            }

            // \PROGRAM FILES\X\A.EXE: path \PROGRAM FILES\X\, file name A, extension EXE
            var slash = prefetchFile.FilePath.LastIndexOf('\\');
            var fileName = prefetchFile.FilePath.Substring(slash + 1);
            var dot = fileName.LastIndexOf('.');
            var query = $"Select * from CIM_DataFile where Path = '{EscapeWql(prefetchFile.FilePath.Substring(0, slash + 1))}'"
                        + $" and FileName = '{EscapeWql(dot < 0 ? fileName : fileName.Substring(0, dot))}'"
                        + $" and Extension = '{EscapeWql(dot < 0 ? string.Empty : fileName.Substring(dot + 1))}'";

            var executable = GetWmiProperties(query).Properties.FirstOrDefault();
            prefetchFile.FileExists = executable != null;
            if (executable == null)
            {
                return;
            }

            prefetchFile.FilePath = executable.GetStringValue("Name");
            prefetchFile.FileSize = executable.GetLongValue("FileSize");
            prefetchFile.Publisher = executable.GetStringValue("Manufacturer");
            prefetchFile.Product = executable.GetStringValue("Product");
            prefetchFile.Version = executable.GetStringValue("Version");
            prefetchFile.Description = executable.GetStringValue("Description");
        }

        #endregion
    }
}
