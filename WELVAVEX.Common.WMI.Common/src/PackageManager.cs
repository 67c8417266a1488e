using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Logger.Serilog;

namespace WELVAVEX.Common.WMI.Common
{
    #region Interfaces
    public interface IRegistryPackageManager
    {
        /// <summary>
        /// The packages of all the files loaded, merged by publisher
        /// </summary>
        RegistryPackages RegistryPackages { get; }
        bool LoadRegistryPackageFile(IEnumerable<string> packageFiles, bool throwOnError);
    }

    public interface IFilePackageManager
    {
        /// <summary>
        /// The packages of all the files loaded, merged by publisher
        /// </summary>
        FilePackages FilePackages { get; }
        bool LoadFilePackageFile(IEnumerable<string> packageFiles, bool throwOnError);
    }
    #endregion

    #region Registry Package Manager
    public class RegistryPackageManager : IRegistryPackageManager
    {
        public RegistryPackages RegistryPackages { get; private set; }

        public RegistryPackageManager()
        {
            RegistryPackages = new RegistryPackages();
        }

        /// <summary>
        /// Load registry package files (a path, or a name such as XRAY found beside the program as XRAY.xml)
        /// and merge their publishers into RegistryPackages
        /// </summary>
        /// <param name="packageFiles">Package file paths or names</param>
        /// <param name="throwOnError">Throw on the first file that cannot be loaded, else log it and skip it</param>
        /// <returns>True when every file was loaded</returns>
        public bool LoadRegistryPackageFile(IEnumerable<string> packageFiles, bool throwOnError)
        {
            return PackageFileReader.LoadAll<RegistryPackages>(packageFiles, throwOnError, Merge);
        }

        private void Merge(RegistryPackages registryPackages)
        {
            foreach (var publisher in registryPackages.Publishers)
            {
                var existing = RegistryPackages.Publishers.Find(x =>
                    string.Equals(x.Name, publisher.Name, StringComparison.InvariantCultureIgnoreCase));
                if (existing == null)
                {
                    RegistryPackages.Publishers.Add(publisher);
                }
                else
                {
                    existing.Packages.AddRange(publisher.Packages);
                }
            }
        }
    }
    #endregion

    #region File Package Manager
    public class FilePackageManager : IFilePackageManager
    {
        public FilePackages FilePackages { get; private set; }

        public FilePackageManager()
        {
            FilePackages = new FilePackages();
        }

        /// <summary>
        /// Load file package files (a path, or a name such as XRAY found beside the program as XRAY.xml)
        /// and merge their publishers into FilePackages
        /// </summary>
        /// <param name="packageFiles">Package file paths or names</param>
        /// <param name="throwOnError">Throw on the first file that cannot be loaded, else log it and skip it</param>
        /// <returns>True when every file was loaded</returns>
        public bool LoadFilePackageFile(IEnumerable<string> packageFiles, bool throwOnError)
        {
            return PackageFileReader.LoadAll<FilePackages>(packageFiles, throwOnError, Merge);
        }

        private void Merge(FilePackages filePackages)
        {
            foreach (var publisher in filePackages.Publishers)
            {
                var existing = FilePackages.Publishers.Find(x =>
                    string.Equals(x.Name, publisher.Name, StringComparison.InvariantCultureIgnoreCase));
                if (existing == null)
                {
                    FilePackages.Publishers.Add(publisher);
                }
                else
                {
                    existing.Packages.AddRange(publisher.Packages);
                }
            }
        }
    }
    #endregion

    #region Package File Reader
    internal static class PackageFileReader
    {
        public static bool LoadAll<T>(IEnumerable<string> packageFiles,
            bool throwOnError,
            Action<T> merge)
        {
            var result = true;
            foreach (var packageFile in packageFiles)
            {
                try
                {
                    merge(Load<T>(packageFile));
                }
                catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException)
                {
                    if (throwOnError)
                    {
                        throw;
                    }
                    Serilogger.Instance.LogMessage(LogTo.Both, MessageLevel.Error, "PackageManager", ex.Message);
                    result = false;
                }
            }

            return result;
        }

        public static T Load<T>(string packageFile)
        {
            var path = Locate(packageFile);
            if (path == null)
            {
                throw new FileNotFoundException($"Package file '{packageFile}' not found (also looked for it beside the program in {AppContext.BaseDirectory})", packageFile);
            }

            try
            {
                using (var stream = File.OpenRead(path))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (InvalidOperationException ex)
            {
                var detail = ex.InnerException == null ? ex.Message : ex.Message + " " + ex.InnerException.Message;
                throw new InvalidDataException($"Package file '{path}' is not a valid {typeof(T).Name} file: {detail}", ex);
            }
        }

        /// <summary>
        /// The package file as given, with .xml added, or else beside the program
        /// </summary>
        public static string Locate(string packageFile)
        {
            if (string.IsNullOrWhiteSpace(packageFile))
            {
                return null;
            }

            var name = Path.GetFileName(packageFile);
            var candidates = new List<string>
            {
                packageFile,
                packageFile + ".xml",
                Path.Combine(AppContext.BaseDirectory, name),
                Path.Combine(AppContext.BaseDirectory, name + ".xml")
            };

            return candidates.FirstOrDefault(File.Exists);
        }
    }
    #endregion
}
