using WELVAVEX.Utilities.ScanWin.Common;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using WELVAVEX.Utilities.ScanWin.Common.Model.Enums;
using WELVAVEX.Common.WMI;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Common.WMI.Common.Enums;
using WELVAVEX.Common.Utilities.Helpers;
using System.IO;

namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    public static class Scan_FlexLM
    {
        #region Constants

        const string SOURCE_REGISTRY = "Registry";
        const string SOURCE_PROCESS = "Process";
        const string SOURCE_ENVIRONMENT = "Environment";
        #endregion

        #region Public Methods

        public static void DoScan(Computer comp, WMI wmi)
        {
            comp.FlexLmLicenseServers.Clear();
            GetFlexLmFilesFromProcess(comp, wmi);
            GetFlexLmFilesFromEnvironment(comp, wmi);
            GetFlexLmFilesFromRegistry(comp, wmi);
            GetFlexLmFilesFromRegistryLicenseManagers(comp, wmi);
        }
        #endregion

        #region Private Methods

        static void GetFlexLmFilesFromProcess(Computer comp, WMI wmi)
        {
            var runningProcesses = comp.RunningProcesses.Where(w => w.Name.Equals("lmgrd.exe", StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(w.CommandLine));
            if (!runningProcesses.Any())
                return;

            var child = comp.RunningProcesses.Where(w => !w.Name.Equals("lmgrd.exe", StringComparison.InvariantCultureIgnoreCase));
            if (!child.Any())
                return;

            WmiFilesToFind filesToFind = new WmiFilesToFind();
            foreach (var process in runningProcesses)
            {
                FlexLmLicenseServer lserver = new FlexLmLicenseServer
                {
                    Process = process.Name,
                    Started = process.CreationTime,
                    Source = SOURCE_PROCESS,
                    VendorProcess = comp.RunningProcesses.Find(w => w.ParentProcessId == process.ProcessId)?.Name
                };
                Arguments arg = new Arguments("T " + process.CommandLine);
                if (arg.Exists("c"))
                {
                    lserver.LicenseFile = arg.First("c");
                    if (!string.IsNullOrEmpty(lserver.LicenseFile))
                        AddFlexLmFilesToFind(filesToFind, lserver);
                }
                if (arg.Exists("l"))
                {
                    lserver.LogFile = arg.First("l");
                    if (!string.IsNullOrEmpty(lserver.LogFile))
                        filesToFind.Add("Flexera", "FlexLM Log File", lserver.LogFile, true, false, FileDecode.FlexLMLog, true, false, 0, true);
                }
                GetFlexLmLicenseDetails(comp, wmi, filesToFind, lserver);
            }
        }

        static void GetFlexLmFilesFromEnvironment(Computer comp, WMI wmi)
        {
            var envs = comp.EnvironmentVariables.Where(w => (w.Name.EndsWith("_LICENSE_SERVER", StringComparison.InvariantCultureIgnoreCase) || w.Name.EndsWith("_LICENSE_FILE", StringComparison.InvariantCultureIgnoreCase)) && !string.IsNullOrEmpty(w.Value));
            if (!envs.Any())
                return;

            var envsPaths = new List<EnvironmentVariable>();
            foreach (EnvironmentVariable env in envs)
            {
                string[] entries = env.Value.Split(';');
                envsPaths.AddRange(entries.Where(entry => Path.IsPathRooted(entry)).Select(entry => new EnvironmentVariable { Name = env.Name, Value = entry }));
            }
            if (!envsPaths.Any())
                return;

            foreach (EnvironmentVariable env in envsPaths)
            {
                WmiFilesToFind filesToFind = new WmiFilesToFind();
                FlexLmLicenseServer lserver = new FlexLmLicenseServer
                {
                    Process = env.Name,
                    LicenseFile = env.Value,
                    Source = SOURCE_ENVIRONMENT
                };
                AddFlexLmFilesToFind(filesToFind, lserver);
                GetFlexLmLicenseDetails(comp, wmi, filesToFind, lserver);
            }
        }

        static void GetFlexLmFilesFromRegistry(Computer comp, WMI wmi)
        {
            var regValues = comp.RegistryKeys.Where(w => (w.Name.Equals("License Server", StringComparison.InvariantCultureIgnoreCase) || w.Name.Equals("License File", StringComparison.InvariantCultureIgnoreCase)) && !string.IsNullOrEmpty(w.Value)).OrderBy(o => o.Value);
            if (!regValues.Any())
                return;

            var regPaths = new List<EnvironmentVariable>();
            string previousValue = string.Empty;
            foreach (RegistryKey reg in regValues)
            {
                if (!reg.Value.Equals(previousValue, StringComparison.InvariantCultureIgnoreCase))
                {
                    previousValue = reg.Value;
                    string[] entries = reg.Value.Split(';');
                    regPaths.AddRange(entries.Where(entry => Path.IsPathRooted(entry)).Select(entry => new EnvironmentVariable { Name = reg.Name, Value = entry }));
                }
            }
            if (!regPaths.Any())
                return;

            WmiFilesToFind filesToFind = new WmiFilesToFind();
            foreach (EnvironmentVariable reg in regPaths)
            {
                FlexLmLicenseServer lserver = new FlexLmLicenseServer
                {
                    Process = reg.Name,
                    LicenseFile = reg.Value,
                    Source = SOURCE_REGISTRY
                };
                AddFlexLmFilesToFind(filesToFind, lserver);
                GetFlexLmLicenseDetails(comp, wmi, filesToFind, lserver);
            }
        }

        static void GetFlexLmFilesFromRegistryLicenseManagers(Computer comp, WMI wmi)
        {
            var flexLmSoftware = comp.RegistryKeys.Where(w => w.Publisher.Equals("Flexera", StringComparison.CurrentCultureIgnoreCase) && w.Package.Equals("Common Licensing", StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(w.Value)).GroupBy(w => w.Key);
            if (!flexLmSoftware.Any())
                return;

            WmiFilesToFind filesToFind = new WmiFilesToFind();
            foreach (var reg in flexLmSoftware)
            {
                string licenceFile = reg.GetRegKeyValue("FlexLM License File");
                string logFile = reg.GetRegKeyValue("FlexLM Log File");
                if (!string.IsNullOrEmpty(licenceFile) || !string.IsNullOrEmpty(logFile))
                {
                    FlexLmLicenseServer lserver = new FlexLmLicenseServer
                    {
                        Process = reg.Key,
                        LicenseFile = licenceFile,
                        Source = SOURCE_REGISTRY
                    };
                    if (!string.IsNullOrEmpty(licenceFile))
                        AddFlexLmFilesToFind(filesToFind, lserver);
                    if (!string.IsNullOrEmpty(logFile))
                        filesToFind.Add("Flexera", "FlexLM Log File", logFile, true, false, FileDecode.FlexLMLog, false, false, 0, true);
                    if (filesToFind.Files.Any())
                        GetFlexLmLicenseDetails(comp, wmi, filesToFind, lserver);
                }
            }
        }

        static void AddFlexLmFilesToFind(WmiFilesToFind filesToFind, FlexLmLicenseServer lserver)
        {
            if (lserver.LicenseFile.IsDirectoryGuess())
            {
                string pth = lserver.LicenseFile.EndsWith("\\") ? lserver.LicenseFile : lserver.LicenseFile + "\\";
                filesToFind.Add("Flexera", "FlexLM License File", pth + "*.lic", true, false, FileDecode.FlexLMLicense, false, false, 0, false);
                filesToFind.Add("Flexera", "FlexLM License File", pth + "*.dat", true, false, FileDecode.FlexLMLicense, false, false, 0, false);
                filesToFind.Add("Flexera", "FlexLM License File", pth + "*.txt", true, false, FileDecode.FlexLMLicense, false, false, 0, false);
            }
            else
                filesToFind.Add("Flexera", "FlexLM License File", lserver.LicenseFile, true, false, FileDecode.FlexLMLicense, false, false, 0, true);
        }

        static void GetFlexLmLicenseDetails(Computer comp, WMI wmi, WmiFilesToFind filesToFind, FlexLmLicenseServer lserver)
        {
            var flex = comp.FlexLmLicenseServers.Find(x => string.Equals(x.LicenseFile, lserver.LicenseFile));
            if (flex != null) return;

            var flexFiles = wmi.FindFiles(filesToFind, FindFilesMethod.Decode);
            if (flexFiles == null || !flexFiles.Files.Any())
                return;

            foreach (WmiFile flexFile in flexFiles.Files)
            {
                string fullPath = flexFile.FullPath();
                FileInformation fileInfo = comp.Files.Find(x => x.GetFullPath().Equals(fullPath, StringComparison.InvariantCultureIgnoreCase));
                if (fileInfo == null || !fileInfo.HasFileContents || !fileInfo.DecodedContents.Any())
                {
                    flexFile.DecodedContents.Add(new DecodedContents
                    {
                        DecodedContentType = flexFile.DecodedContents.FirstOrDefault()?.DecodedContentType,
                        Product = fullPath,
                        Description = "FileName",
                        Type = flexFile.DecodedContents.FirstOrDefault()?.Type
                    });

                    //Now check for licence file server entries
                    //Autodesk
                    var autodeskVendorDaemons = StringConsts.AUTODESK_VENDOR_DAEMONS;
                    var flexVendor = flexFile.DecodedContents.FirstOrDefault(w => w.Description.Equals("VendorDaemon", StringComparison.InvariantCultureIgnoreCase));
                    if (flexVendor != null && autodeskVendorDaemons.Any(w => flexVendor.Product.StartsWith(w, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        foreach (var flexLic in flexFile.DecodedContents.Where(w => w.DecodedContentType.Equals("FlexLMLicense")))
                        {
                            switch (flexLic.Description)
                            {
                                case "LicenseServer":
                                    lserver.LicenseFileServerEntries.Add(new FlexLmLicenseServerEntry
                                    {
                                        ValueType = LicenseValueType.LicenseServer,
                                        Value = flexLic.Product
                                    });
                                    break;

                                case "ServerHostID":
                                    lserver.LicenseFileServerEntries.Add(new FlexLmLicenseServerEntry
                                    {
                                        ValueType = LicenseValueType.ServerHostID,
                                        Value = flexLic.Product
                                    });
                                    break;

                                case "HardwareKeyID":
                                    lserver.LicenseFileServerEntries.Add(new FlexLmLicenseServerEntry
                                    {
                                        ValueType = LicenseValueType.HardwareKeyID,
                                        Value = flexLic.Product
                                    });
                                    break;

                                case "NodeLockedHostID":
                                    lserver.LicenseFileServerEntries.Add(new FlexLmLicenseServerEntry
                                    {
                                        ValueType = LicenseValueType.NodeLockedHostID,
                                        Value = flexLic.Product
                                    });
                                    break;

                                case "LicenseWebKey":
                                    lserver.LicenseFileServerEntries.Add(new FlexLmLicenseServerEntry
                                    {
                                        ValueType = LicenseValueType.LicenseWebKey,
                                        Value = flexLic.Product
                                    });
                                    break;

                                case "SerialNumber":
                                    lserver.LicenseFileServerEntries.Add(new FlexLmLicenseServerEntry
                                    {
                                        ValueType = LicenseValueType.SerialNumber,
                                        Value = flexLic.Product
                                    });
                                    break;

                                case "LicenseExpiry":
                                    lserver.LicenseFileServerEntries.Add(new FlexLmLicenseServerEntry
                                    {
                                        ValueType = LicenseValueType.LicenseExpiry,
                                        Value = flexLic.Product
                                    });
                                    break;

                                case "Install":
                                    lserver.LicenseFileServerEntries.Add(new FlexLmLicenseServerEntry
                                    {
                                        ValueType = LicenseValueType.Install,
                                        Value = flexLic.Product
                                    });
                                    break;

                                case "VendorDaemon":
                                    lserver.LicenseFileServerEntries.Add(new FlexLmLicenseServerEntry
                                    {
                                        ValueType = LicenseValueType.VendorDaemon,
                                        Value = flexLic.Product
                                    });
                                    break;

                                case "FileName":
                                    lserver.LicenseFileServerEntries.Add(new FlexLmLicenseServerEntry
                                    {
                                        ValueType = LicenseValueType.FileName,
                                        Value = flexLic.Product
                                    });
                                    break;

                                default:
                                    lserver.LicenseFileServerEntries.Add(new FlexLmLicenseServerEntry
                                    {
                                        ValueType = LicenseValueType.Unknown,
                                        Value = flexLic.Product
                                    });
                                    break;
                            }
                        }
                        comp.AddOrReplaceFile(flexFile.AsFileInformation());
                    }
                }
            }
            comp.FlexLmLicenseServers.Add(lserver);
        }
        #endregion
    }
}
