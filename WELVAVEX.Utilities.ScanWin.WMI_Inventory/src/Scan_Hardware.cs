#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Logger.Serilog;
using WELVAVEX.Common.WMI;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Common.WMI.Common.Enums;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Common.Model.Enums;
using static WELVAVEX.Common.Utilities.Helpers.ExtensionMethods;
using WELVAVEX.Common.Utilities.Helpers;

#endregion

namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    public static class Scan_Hardware
    {
        public static void DoScan(Computer comp, WMI wmi, IOptions options)
        {
            ILogger logger = Serilogger.Instance;
            var hardware = new Hardware
            {
                LastSeenDate = DateTime.UtcNow
            };

            // CPU
            WmiProperties Hardware_Processor = wmi.GetWmiProperties(@"Select * from Win32_Processor");
            if (Hardware_Processor.Properties.Any())
            {
                hardware.CpuCount = Hardware_Processor.Properties.Count;
                hardware.CpuCores = Hardware_Processor.Properties[0].GetIntValue("NumberOfCores");
                hardware.CpuName = Hardware_Processor.Properties[0].GetStringValue("Name");
                hardware.CpuLogical = Hardware_Processor.Properties[0].GetIntValue("NumberOfLogicalProcessors");
                hardware.CpuSpeed = Hardware_Processor.Properties[0].GetIntValue("MaxClockSpeed");
                hardware.CpuInfo.Manufacturer = Hardware_Processor.Properties[0].GetStringValue("Manufacturer");
                hardware.CpuInfo.Description = Hardware_Processor.Properties[0].GetStringValue("Description");
                hardware.CpuInfo.AddressWidth = Hardware_Processor.Properties[0].GetIntValue("AddressWidth");
                hardware.CpuInfo.Architecture = Hardware_Processor.Properties[0].GetIntValue("Architecture");
                if (!string.IsNullOrEmpty(hardware.CpuInfo.Description))
                {
                    var cpuDetails = ParseCpuDescription(hardware.CpuInfo.Description);
                    hardware.CpuInfo.Family = cpuDetails.Family;
                    hardware.CpuInfo.Model = cpuDetails.Model;
                    hardware.CpuInfo.Stepping = cpuDetails.Stepping;
                }

                if (hardware.CpuCores > 0 && hardware.CpuLogical > 0)
                    hardware.CoreThreads = hardware.CpuLogical / hardware.CpuCores;
                if (hardware.CpuCount > 0 && hardware.CpuLogical > 0)
                    hardware.CpuLogical = hardware.CpuCount * hardware.CpuLogical;
                if (hardware.CoreThreads != null)
                    hardware.MultiThreading = hardware.CoreThreads > 1;
            }

            // OS
            WmiProperties Hardware_OS =
                wmi.GetWmiProperties(
                    @"Select Name, ServicePackMajorVersion, InstallDate, OSLanguage, Version, LastBootUpTime from Win32_OperatingSystem");
            if (Hardware_OS.Properties.Any())
            {
                var osName = Hardware_OS.Properties[0].GetStringValue("Name");
                if (!string.IsNullOrEmpty(osName) && osName.Contains('|'))
                    hardware.OperatingSystem = osName.Split('|')[0].Trim();
                hardware.ServicePack = Hardware_OS.Properties[0].GetStringValue("ServicePackMajorVersion");
                if (hardware.ServicePack == "0")
                    hardware.ServicePack = "RTM";
                hardware.WindowsInstallDate = Hardware_OS.Properties[0].GetDateTimeValue("InstallDate");
                hardware.BootTime = Hardware_OS.Properties[0].GetDateTimeValue("LastBootUpTime");
                hardware.OsVersion = Hardware_OS.Properties[0].GetStringValue("Version");
                hardware.Lcid = Hardware_OS.Properties[0].GetIntValue("OSLanguage");
                if (hardware.Lcid != null && hardware.Lcid > 0)
                    try
                    {
                        var culture = new CultureInfo((int)hardware.Lcid);
                        hardware.LcidCode = culture.Name;
                        hardware.LcidName = culture.EnglishName;
                    }
                    catch (Exception ex)
                    {
                        logger.LogMessage(LogTo.FileOnly, MessageLevel.Error, nameof(WMI_Inventory),
                            $"Error instantiating CultureInfo({hardware.Lcid}) {wmi.ComputerName}: {ex.Message}");
                    }
            }

            // Timezone
            WmiProperties Hardware_TimeZone =
                wmi.GetWmiProperties(@"Select Description from Win32_TimeZone");
            if (Hardware_TimeZone.Properties.Any())
                hardware.TimeZone = Hardware_TimeZone.Properties[0].GetStringValue("Description");

            // System
            WmiProperties Hardware_Computer =
                wmi.GetWmiProperties(
                    @"Select Manufacturer, Model, TotalPhysicalMemory, Domain, UserName from Win32_ComputerSystem");
            if (Hardware_Computer.Properties.Any())
            {
                hardware.Make = Hardware_Computer.Properties[0].GetStringValue("Manufacturer");
                hardware.Model = Hardware_Computer.Properties[0].GetStringValue("Model");
                hardware.Domain = Hardware_Computer.Properties[0].GetStringValue("Domain");
                hardware.User = Hardware_Computer.Properties[0].GetStringValue("UserName");
                hardware.RamInBytes = Hardware_Computer.Properties[0].GetLongValue("TotalPhysicalMemory");
            }

            // Bios
            WmiProperties Hardware_Bios =
                wmi.GetWmiProperties(@"Select SerialNumber, ReleaseDate from Win32_BIOS");
            if (Hardware_Bios.Properties.Any())
            {
                hardware.SerialNumber = Hardware_Bios.Properties[0].GetStringValue("SerialNumber");
                hardware.BiosDate = Hardware_Bios.Properties[0].GetDateTimeValue("ReleaseDate");
            }

            // IP
            WmiProperties Hardware_IP =
                wmi.GetWmiProperties(
                    @"Select IPAddress from Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'True'");
            if (Hardware_IP.Properties.Any())
            {
                var ipAddresses = new StringBuilder();
                foreach (var p in Hardware_IP.Properties)
                    ipAddresses.Append(ipAddresses.Length > 0 ? ";" : string.Empty).Append(p.GetStringValue("IPAddress"));
                hardware.IpAddress = ipAddresses.ToString();
            }

            // Battery
            WmiProperties Hardware_Battery =
                wmi.GetWmiProperties(@"Select Description from Win32_Battery");
            if (Hardware_Battery.Properties.Any())
                hardware.Battery = Hardware_Battery.Properties[0].GetStringValue("Description");

            // SKU
            WmiProperties Hardware_Productinfo =
                wmi.GetWmiProperties(@"Root/WMI", @"Select SystemSKU from MS_SystemInformation");
            if (Hardware_Productinfo.Properties.Any())
                hardware.SystemSku = Hardware_Productinfo.Properties[0].GetStringValue("SystemSKU");

            // Class
            if (!string.IsNullOrEmpty(hardware.OperatingSystem) && hardware.OperatingSystem.Contains("Server"))
                hardware.Class = "Server";
            else if (!string.IsNullOrEmpty(hardware.Battery))
                hardware.Class = "Laptop";
            else if (!string.IsNullOrEmpty(hardware.OperatingSystem))
                hardware.Class = "Desktop";

            var virtualResult = DeviceHelper.IsVirtual(hardware.Make, hardware.Model, hardware.SerialNumber);
            hardware.IsVirtual = virtualResult.IsVirtual;
            hardware.VirtualisationType = virtualResult.VirtualisationType;

            // HyperV
            if (wmi.WmiClassExists("Win32_ServerFeature"))
                try
                {
                    comp.VirtualMachines.Clear();
                    var hyperVFeature = wmi.GetWmiProperties(@"Select Name, ID, ParentID from Win32_ServerFeature WHERE ID = 20");
                    if (hyperVFeature.Properties.Any())
                    {
                        hardware.HyperVEnabled = true;
                        var vms =
                            wmi.GetWmiProperties(@"root\virtualization\v2",
                                @"select * from Msvm_ComputerSystem where Caption='Virtual Machine'");
                        if (vms != null && vms.Properties.Any())
                            foreach (var vm in vms.Properties)
                            {
                                var virtMachine = new VirtualMachine
                                {
                                    Name = vm.GetStringValue("ElementName"),
                                    Enabled = vm.GetStringValue("EnabledState") == "2",
                                    vCpuCount = vm.GetIntValue("HwThreadsPerCoreRealized") ?? 0,
                                    InstallDate = vm.GetDateTimeValue("InstallDate"),
                                    ChangedDate = vm.GetDateTimeValue("TimeOfLastStateChange")
                                };
                                comp.VirtualMachines.Add(virtMachine);
                            }
                    }
                    else
                    {
                        hardware.HyperVEnabled = false;
                    }
                }
                catch (Exception ex)
                {
                    logger.LogMessage(LogTo.FileOnly, MessageLevel.Error, nameof(WMI_Inventory),
                        "Error detecting Hyper-V on " + wmi.ComputerName + ": " + ex.Message);
                }
            else
            {
                hardware.HyperVEnabled = false;
                comp.VirtualMachines.Clear();
            }

            // Network Adapters
            if (options.NetworkAdapterScan)
            {
                hardware.NetworkAdapters.Clear();
                hardware.NetworkAdapters = GetNetworkAdapters(wmi);
            }

            // Disks
            if (options.DisksScan)
            {
                hardware.Disks.Clear();
                hardware.Disks = GetDisks(wmi);
            }

            // Last local / Rds User
            if (string.IsNullOrEmpty(hardware.User))
                try
                {
                    hardware.User = GetRdsLastLoggedOnUser(wmi);
                }
                catch (Exception ex)
                {
                    logger.LogMessage(LogTo.Both, MessageLevel.Warning, "Scan_Hardware.DoScan",
                        "Error running GetRdsLastLoggedOnUser on " + comp.Name + ": " +
                        ex.Message);
                }

            comp.WindowsInstalls = GetPreviousWindowsInstalls(wmi);
            hardware.OriginalWindowsInstallDate = comp.WindowsInstalls.Any()
                ? comp.WindowsInstalls.Min(x => x.InstallDate)
                : (DateTime?)null;

            // TPM
            hardware.TpmModule = GetTpmModule(wmi, comp, logger);

            // Office Shared Computer Licensing
            hardware.MsSCL = GetSharedComputerLicensingStatus(wmi);

            // Populate computer object
            comp.Hardware = hardware;
        }

        #nullable enable
        private static TpmModule? GetTpmModule(WMI wmi, Computer comp, ILogger logger)
        {
            TpmModule? result = null;
            
            try
            {
                result = GetTpmModuleFromWmi(wmi);
            }
            catch (System.Management.ManagementException ex) when (ex.ErrorCode == System.Management.ManagementStatus.AccessDenied) 
            {
                logger.LogMessage(LogTo.FileOnly, MessageLevel.Warning, nameof(Scan_Hardware) + '.' + nameof(GetTpmModule),
                    $"Insufficient permissions to access TPM details on {comp.Name}");
                comp.Errors.Add(new Error
                {
                    Level = SwLogLevel.Warning,
                    Source = nameof(Scan_Hardware) + '.' + nameof(DoScan),
                    Message = $"Insufficient permissions to access TPM details"
                });
            }
            catch (Exception ex)
            {
                logger.LogMessage(LogTo.FileOnly, MessageLevel.Warning, nameof(Scan_Hardware) + '.' + nameof(GetTpmModule),
                    $"Unable to access TPM details on {comp.Name}: {ex.Message}");
                comp.Errors.Add(new Error
                {
                    Level = SwLogLevel.Warning,
                    Source = nameof(Scan_Hardware) + '.' + nameof(DoScan),
                    Message = $"Unable to access TPM details: {ex.Message}"
                });
            }
            
            if (result == null || result.IsPresent != true)
            {
                try
                {
                    result = GetTpmModuleFromDevices(wmi);
                }
                catch (Exception ex)
                {
                    logger.LogMessage(LogTo.FileOnly, MessageLevel.Warning, nameof(Scan_Hardware) + '.' + nameof(GetTpmModule),
                        $"Unable to retrieve TPM details from PNP devices on {comp.Name}: {ex.Message}");
                    comp.Errors.Add(new Error
                    {
                        Level = SwLogLevel.Warning,
                        Source = nameof(Scan_Hardware) + '.' + nameof(DoScan),
                        Message = $"Unable to retrieve TPM details from PNP devices: {ex.Message}"
                    });
                }
            }
            
            return result;
        }

        private static TpmModule? GetTpmModuleFromWmi(WMI wmi)
        {
            TpmModule? tpm = new();
            
            var tpmResult = wmi.GetWmiProperties(@"root/cimv2/Security/MicrosoftTpm", @"Select * from Win32_Tpm");
            if (tpmResult is {Properties.Count: > 0})
            {
                var tpmProperties = tpmResult.Properties[0];
                tpm.Manufacturer = tpmProperties.GetStringValue("ManufacturerIdTxt");
                tpm.Version = tpmProperties.GetStringValue("ManufacturerVersion");
                tpm.Spec = tpmProperties.GetStringValue("SpecVersion");
                tpm.IsActivated = tpmProperties.GetStringValue("IsActivated_InitialValue")?.ParseBool();
                tpm.IsEnabled = tpmProperties.GetStringValue("IsEnabled_InitialValue")?.ParseBool();
                tpm.IsOwned = tpmProperties.GetStringValue("IsOwned_InitialValue")?.ParseBool();
                tpm.IsPresent = true;
            }
            else
            {
                tpm.IsPresent = false;
            }

            return tpm;
        }

        private static TpmModule? GetTpmModuleFromDevices(WMI wmi)
        {
            TpmModule tpm = new();
            
            var devices =
                wmi.GetWmiProperties(
                    @"select Manufacturer, Caption from Win32_PnPEntity where Service = 'TPM' and Status = 'OK'");
            if (devices is {Properties.Count: > 0})
            {
                var device = devices.Properties[0];
                if (device is {})
                {
                    tpm.Manufacturer = device.GetStringValue("Manufacturer");
                    tpm.Version = device.GetStringValue("Caption");
                    tpm.Spec = Regex.Replace(tpm.Version, @"[^0-9.]", "");
                    tpm.IsPresent = true;
                }
                else
                {
                    tpm.IsPresent = false;
                }
            }
            else
            {
                tpm.IsPresent = false;
            }
            return tpm;
        }
        #nullable disable

        private static List<NetworkAdapter> GetNetworkAdapters(WMI wmi)
        {
            var adapters = new List<NetworkAdapter>();

            // Try Class method first
            WmiProperties adapterResults;
            var isBeforeWindows7 = false;
            try
            {
                adapterResults = wmi.GetWmiProperties(
                    @"select Index, Manufacturer, Name, MACAddress, PhysicalAdapter, NetEnabled from Win32_NetworkAdapter where Installed=1");
            }
            catch
            {
                adapterResults = wmi.GetWmiProperties(
                    @"select Index, Manufacturer, Name, MACAddress, AdapterType, NetConnectionStatus from Win32_NetworkAdapter where Installed=1");
                isBeforeWindows7 = true;
            }

            var netConfigResult = wmi.GetWmiProperties(
                @"select Index, IPAddress, IPSubnet, DefaultIPGateway, DNSServerSearchOrder, DHCPServer from Win32_NetworkAdapterConfiguration where IPEnabled=True");

            if (adapterResults == null || !adapterResults.Properties.Any())
                return adapters;

            foreach (var p in adapterResults.Properties)
            {
                var adapter = new NetworkAdapter
                {
                    Index = p.GetIntValue("Index").Value,
                    Manufacturer = p.GetStringValue("Manufacturer"),
                    Name = p.GetStringValue("Name"),
                    MAC = p.GetStringValue("MACAddress")
                };

                if (!isBeforeWindows7)
                {
                    // Physical/Virtual adapter false/true is only available from 0x06010000
                    var enable = p.GetStringValue("NetEnabled");
                    var phys = p.GetStringValue("PhysicalAdapter");
                    adapter.IsEnabled = enable == "True";
                    adapter.IsPhysical = phys == "True";
                }
                else
                {
                    var status = p.GetStringValue("NetConnectionStatus");
                    var adaptType = p.GetStringValue("AdapterType");
                    adapter.IsEnabled = status == "2";
                    adapter.IsPhysical = adaptType == "Ethernet 802.3";
                }

                if (netConfigResult != null)
                    foreach (var ip in netConfigResult.Properties)
                    {
                        var subIndex = ip.GetIntValue("Index").Value;
                        if (adapter.Index != subIndex)
                            continue;
                        adapter.IPs = ip.GetStringValue("IPAddress");
                        adapter.Subnet = ip.GetStringValue("IPSubnet");
                        adapter.Gateway = ip.GetStringValue("DefaultIPGateway");
                        adapter.DHCP = ip.GetStringValue("DHCPServer");
                        adapter.DNS = ip.GetStringValue("DNSServerSearchOrder");
                        break;
                    }

                adapters.Add(adapter);
            }

            return adapters;
        }

        private static string GetRdsLastLoggedOnUser(WMI wmi)
        {
            // Determine latest explorer.exe owner
            string lastLoggedOnUser = null;
            var result = wmi.GetWmiProperties(@"select ProcessId, CreationDate from Win32_process where name = 'explorer.exe'");
            // Order by newest explore.exe
            var sortedList = result.Properties.OrderByDescending(x => x["CreationDate"]);
            var latestpid = sortedList.FirstOrDefault()?["ProcessId"];
            if (!string.IsNullOrEmpty(latestpid))
            {
                var pid = int.Parse(latestpid);
                lastLoggedOnUser = wmi.GetProcessOwner(pid);
            }

            return lastLoggedOnUser;
        }

        private static bool GetSharedComputerLicensingStatus(WMI wmi)
        {
            var isEnabled = false;
            try
            {
                var result = wmi.GetRegistryValues(RegHive.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Office\ClickToRun\Configuration",
                    false, 0, new RegProperty("SharedComputerLicensing"));
                if (result.WmiRegResultItems.Any())
                {
                    var val = result.WmiRegResultItems[0].GetRegKeysByName("SharedComputerLicensing").FirstOrDefault();
                    isEnabled = val?.Value.ToString() == "1";
                }
            }
            catch (Exception ex)
            {
                Serilogger.Instance.LogMessage(LogTo.Both, MessageLevel.Error,
                    "Scan_Hardware.GetSharedComputerLicensingStatus", "Error collecting SharedComputerLicensing: " + ex.Message);
            }

            return isEnabled;
        }

        private static List<Disk> GetDisks(WMI wmi)
        {
            var disks = new List<Disk>();

            var logicalDisks = wmi.GetWmiProperties(
                @"select DeviceID, VolumeSerialNumber, Size, FreeSpace from Win32_LogicalDisk where DriveType=3");
            var bootVolumes = wmi.GetWmiProperties(@"Select DriveLetter FROM Win32_Volume where BootVolume=True");
            var bootDrive = bootVolumes?.Properties?.FirstOrDefault()?.Values?.FirstOrDefault();
            if (logicalDisks == null || !logicalDisks.Properties.Any())
                return disks;

            foreach (var p in logicalDisks.Properties)
                if (p.Exists("Size") && p.Exists("FreeSpace"))
                {
                    var disk = new Disk
                    {
                        Device = p.GetStringValue("DeviceID"),
                        Serial = p.GetStringValue("VolumeSerialNumber"),
                        Size = (ulong)p.GetLongValue("Size").Value,
                        Free = (ulong)p.GetLongValue("FreeSpace").Value
                    };
                    disk.IsBoot = !string.IsNullOrEmpty(bootDrive) && bootDrive.Equals(disk.Device, StringComparison.InvariantCultureIgnoreCase);
                    disks.Add(disk);
                }

            return disks;
        }

        private static List<WindowsInstallItem> GetPreviousWindowsInstalls(WMI wmi)
        {
            var windowsInstalls = new List<WindowsInstallItem>();

            try
            {
                var baseKeys = wmi.GetRegKeys(RegHive.HKEY_LOCAL_MACHINE, @"SYSTEM\Setup")
                    .Where(w => w.StartsWith("Source OS (", StringComparison.InvariantCultureIgnoreCase))
                    .Select(s => @"SYSTEM\Setup\" + s).ToList();
                baseKeys.Add(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                var props = new[]
                {
                    new RegProperty("CurrentBuild"), new RegProperty("InstallDate"), new RegProperty("EditionId"),
                    new RegProperty("ProductName")
                };
                foreach (var baseKey in baseKeys)
                {
                    var result = wmi.GetRegistryValues(RegHive.HKEY_LOCAL_MACHINE, baseKey, false, 0, props);
                    if (result != null && result.WmiRegResultItems.Any())
                    {
                        var windowsInstall = new WindowsInstallItem
                        {
                            Name = baseKey.Substring(baseKey.LastIndexOf(@"\") + 1),
                            Product = result.WmiRegResultItems.FirstOrDefault()?.GetRegKeyValue("ProductName")
                                ?.ToString(),
                            Edition = result.WmiRegResultItems.FirstOrDefault()?.GetRegKeyValue("EditionId")
                                ?.ToString(),
                            Build = result.WmiRegResultItems.FirstOrDefault()?.GetRegKeyValue("CurrentBuild")
                                ?.ToString()
                        };
                        var installDate = (uint)result.WmiRegResultItems.FirstOrDefault()?.GetRegKeyValue("InstallDate");
                        var unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        windowsInstall.InstallDate = unixEpoch.AddSeconds(installDate);
                        windowsInstalls.Add(windowsInstall);
                    }
                }
            }
            catch (Exception ex)
            {
                Serilogger.Instance.LogMessage(LogTo.Both,
                    MessageLevel.Error, "Scan_Hardware.GetPreviousWindowsInstalls",
                    "Error collecting previous windows install dates: " + ex.Message);
            }

            return windowsInstalls.OrderByDescending(x => x.InstallDate).ToList();
        }

        // https://wutils.com/wmi/root/cimv2/win32_processor/
        internal struct CpuDetails
        {
            public int? Family { get; set; }
            public int? Model { get; set; }
            public int? Stepping { get; set; }
        }
        
        private static CpuDetails ParseCpuDescription(string cpuDescription)
        {
            const string rgxStringFamilyModelStepping = @"^.*Family\s(?<Family>\d{1,2})\sModel\s(?<Model>\d{1,3})\sStepping\s(?<Stepping>\d{1,2})$";
            CpuDetails cpu = new();
            if (string.IsNullOrEmpty(cpuDescription)) return cpu;

            var match = Regex.Match(cpuDescription, rgxStringFamilyModelStepping);
            if (match.Success)
            {
                cpu.Family = match.Groups["Family"].Value.ParseInt() ?? -1;
                cpu.Model = match.Groups["Model"].Value.ParseInt() ?? -1;
                cpu.Stepping = match.Groups["Stepping"].Value.ParseInt() ?? -1;
            }
            return cpu;
        }
    }
}
