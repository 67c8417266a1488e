using WELVAVEX.Common.Utilities.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using WELVAVEX.Common.WMI.Common.Enums;

namespace WELVAVEX.Common.WMI.Common
{
    public static class ExtensionMethods
    {
        #region Locales
        public static readonly string[] Locales = new[] 
        { 
            "409",
            "407",
            "40C",
            "410",
            "40A",
            "415",
            "40E",
            "405",
            "419",
            "416",
            "804",
            "404",
            "412",
            "411" 
        };
        #endregion

        #region Get Values from Dictionary
        public static string GetStringValue(this Dictionary<string, string> properties
            , string propertyName)
        {
            if (!properties.ContainsKey(propertyName) || string.IsNullOrEmpty(properties[propertyName]))
            {
                return null;
            }

            return properties[propertyName];
        }
        public static int? GetIntValue(this Dictionary<string, string> properties, string propertyName)
        {
            if (!properties.ContainsKey(propertyName) || string.IsNullOrEmpty(properties[propertyName]))
            {
                return null;
            }

            return int.TryParse(properties[propertyName], out var result) ? result : (int?)null;
        }
        public static long? GetLongValue(this Dictionary<string, string> properties, string propertyName)
        {
            if (!properties.ContainsKey(propertyName) || string.IsNullOrEmpty(properties[propertyName]))
            {
                return null;
            }

            return long.TryParse(properties[propertyName], out var result) ? result : (long?)null;
        }
        public static DateTime? GetDateTimeValue(this Dictionary<string, string> properties, string propertyName)
        {
            if (!properties.ContainsKey(propertyName) || string.IsNullOrEmpty(properties[propertyName]))
            {
                return null;
            }

            var split = properties[propertyName].Split(new[] { '.' });
            if (!split.Any())
            {
                return null;
            }

            // check whether it is a custom date string i.e. "yyyyMMddHHmmss.fFFFFFzzz"
            if (DateTime.TryParseExact(split[0],
                    "yyyyMMddHHmmss",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out var dateTime))
            {
                return dateTime;
            }

            // check whether it is a standard date/time string
            DateTime.TryParse(split[0],
                CultureInfo.CurrentCulture,
                DateTimeStyles.None,
                out dateTime);
            return dateTime;
        }
        public static string GetIfExists(this Dictionary<string, string> properties, string propertyName)
        {
            return properties.ContainsKey(propertyName) ? properties[propertyName] : null;
        }
        public static bool Exists(this Dictionary<string, string> properties, string propertyName)
        {
            return properties.ContainsKey(propertyName);
        }
        #endregion

        #region Package Sub Key
        public static bool TryParse(this PackageSubKey packageSubKey
            , out RegHive? regHive, out string subKey)
        {
            if (string.IsNullOrEmpty(packageSubKey.Name))
            {
                regHive = null;
                subKey = null;
                return false;
            }

            if (packageSubKey.Name.StartsWith("HKEY_LOCAL_MACHINE", StringComparison.InvariantCultureIgnoreCase))
            {
                regHive = RegHive.HKEY_LOCAL_MACHINE;
                subKey = packageSubKey.Name.Replace("HKEY_LOCAL_MACHINE\\", string.Empty, StringComparison.InvariantCultureIgnoreCase);
                return true;
            }

            if (packageSubKey.Name.StartsWith("HKEY_CURRENT_USER", StringComparison.InvariantCultureIgnoreCase))
            {
                regHive = RegHive.HKEY_CURRENT_USER;
                subKey = packageSubKey.Name.Replace("HKEY_CURRENT_USER\\", string.Empty, StringComparison.InvariantCultureIgnoreCase);
                return true;
            }

            if (packageSubKey.Name.StartsWith("HKEY_CLASSES_ROOT", StringComparison.InvariantCultureIgnoreCase))
            {
                regHive = RegHive.HKEY_CLASSES_ROOT;
                subKey = packageSubKey.Name.Replace("HKEY_CLASSES_ROOT\\", string.Empty, StringComparison.InvariantCultureIgnoreCase);
                return true;
            }

            if (packageSubKey.Name.StartsWith("HKEY_CURRENT_CONFIG", StringComparison.InvariantCultureIgnoreCase))
            {
                regHive = RegHive.HKEY_CURRENT_CONFIG;
                subKey = packageSubKey.Name.Replace("HKEY_CURRENT_CONFIG\\", string.Empty, StringComparison.InvariantCultureIgnoreCase);
                return true;
            }

            if (packageSubKey.Name.StartsWith("HKEY_USERS", StringComparison.InvariantCultureIgnoreCase))
            {
                regHive = RegHive.HKEY_USERS;
                subKey = packageSubKey.Name.Replace("HKEY_USERS\\", string.Empty, StringComparison.InvariantCultureIgnoreCase);
                return true;
            }

            regHive = null;
            subKey = null;
            return false;
        }
        #endregion

        #region Convert
        public static WmiFilesToFind AsWmiFilesToFind(this FilePackages filePackages)
        {
            var results = new WmiFilesToFind();

            if (filePackages == null
                || !filePackages.Publishers.Any())
            {
                return results;
            }

            foreach (var publisher in filePackages.Publishers)
            {
                foreach (var package in publisher.Packages)
                {
                    foreach (var file in package.Files)
                    {                        
                        var path = file.Path;
                        var drive = string.Empty;
                        if (path != null
                            && path.Length > 2 
                            && path[1] == ':')
                        {
                            drive = path.Substring(0, 2);
                            path = path.Substring(2, path.Length - 2);
                        }
                                                                          
                        var fileDecode = file.Decode.ToEnum(FileDecode.None);

                        results.Add(publisher.Name
                            , package.Name
                            , drive
                            , path
                            , file.FileName
                            , file.Extension
                            , file.Collect
                            , file.Delete
                            , fileDecode
                            , file.ClearContentsAfterDecoding
                            , file.Recurse
                            , file.RecurseDepth
                            , file.Mandatory);
                    }
                }
            }

            return results;
        }
        public static WmiProcesses AsWmiProcesses(this FilePackages filePackages)
        {
            var results = new WmiProcesses();

            if (filePackages == null
                || !filePackages.Publishers.Any())
            {
                return results;
            }

            foreach (var publisher in filePackages.Publishers)
            {
                foreach (var package in publisher.Packages)
                {
                    if (package.Process != null)
                    {
                        results.Add(publisher.Name,
                            package.Name,
                            package.Process.WaitMs,
                            package.Process.Script);
                    }
                }
            }

            return results;
        }
        public static WmiFilesToCopy AsWmiFilesToCopy(this FilePackages filePackages)
        {
            var results = new WmiFilesToCopy();

            if (filePackages == null
                || !filePackages.Publishers.Any())
            {
                return results;
            }

            foreach (var publisher in filePackages.Publishers)
            {
                foreach (var package in publisher.Packages)
                {
                    foreach (var file in package.CopyFiles)
                    {
                        var sourcePath = AssemblyHelper.GetExecutingAssemblyPath();
                        
                        results.Add(
                            publisher.Name,
                            package.Name,
                            sourcePath,
                            file.Path,
                            file.FileName,
                            file.Overwrite,
                            file.CleanUp);
                    }
                }
            }

            return results;
        }
        public static RegsToFind AsRegsToFind(this RegistryPackages registryPackages)
        {
            var results = new RegsToFind();

            if (registryPackages == null
                || !registryPackages.Publishers.Any())
            {
                return results;
            }

            foreach (var publisher in registryPackages.Publishers)
            {
                foreach (var package in publisher.Packages)
                {
                    foreach (var subkey in package.SubKeys)
                    {
                        if (!subkey.TryParse(out var regHive, out var subkeyName))
                        {
                            continue;
                        }

                        var properties = subkey.Properties
                            .Select(x => new RegProperty(x.PropertyName,
                                x.ResultName,
                                x.DecodeMethod)).ToList();

                        if (subkey.Substitute != null
                            && subkey.Substitute.Equals("Locale", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // check for internationalised sub keys for every locale
                            foreach (var locale in Locales)
                            {
                                var localeSubKey = subkeyName.Replace("{locale}", locale);

                                results.Add(publisher.Name,
                                    package.Name,
                                    regHive.Value,
                                    localeSubKey,
                                    subkey.Mandatory,
                                    properties);
                            }
                        }
                        else
                        {
                            results.Add(publisher.Name,
                                package.Name,
                                regHive.Value,
                                subkeyName,
                                subkey.Mandatory,
                                properties);
                        }
                    }
                }
            }

            return results;
        }
        #endregion

        #region Registry
        public static string GetKeyName(this RegHive regHive, string subkey)
        {
            return subkey.StartsWith("\\")
                ? $"{regHive}{subkey}"
                : $"{regHive}\\{subkey}";
        }
        #endregion

        #region Local Path To UNC path
        public static string LocalPathToUncPath(this string localPath,
            string computer)
        {
            if (string.IsNullOrEmpty(computer) 
                || string.IsNullOrEmpty(localPath))
            {
                return null;
            }

            if (localPath.Length < 3)
            {
                return null;
            }

            var driveLetter = localPath[0];
            var subFolder = localPath.Substring(2, localPath.Length - 2);
            return $"\\\\{computer}\\{driveLetter}${subFolder}";
        }
        #endregion
        #region Path

        public static string GetFirstFolderInPath(this string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            path = Path.GetFullPath(path);

            if (path.StartsWith("\\\\"))
            {
                // UNC path
                var last = path;
                while (true)
                {
                    var dir = Path.GetDirectoryName(path);
                    if (string.IsNullOrEmpty(Path.GetFileName(dir)))
                    {
                        path = last;
                        break;
                    }
                    last = path;
                    path = dir;
                }
            }
            else
            {
                // drive path
                while (true)
                {
                    var dir = Path.GetDirectoryName(path);
                    if (string.IsNullOrEmpty(Path.GetFileName(dir)))
                    {
                        break;
                    }
                    path = dir;
                }
            }

            return path;
        }
        #endregion
        #region Regex Extensions
        public static string GetVersionFromString(this string value)
        {
            var result = string.Empty;

            if (string.IsNullOrEmpty(value))
            {
                return result;
            }

            var regex = new Regex("(?:.*\\s)?[Vv]?(?<Version>\\d+\\.?\\d*\\.?\\d*\\.?\\d*\\.?\\d*)");
            var match = regex.Match(value);
            if (match.Success)
            {
                result = match.Groups["Version"].Value;
            }

            return result;
        }
        #endregion
    }
}
