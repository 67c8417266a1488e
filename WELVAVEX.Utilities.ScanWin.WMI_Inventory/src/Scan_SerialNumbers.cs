using WELVAVEX.Common.Logger;
using WELVAVEX.Common.WMI;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Common.WMI.Common.Enums;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    public static class Scan_SerialNumbers
    {
        public static void DoScan_RegistryPackages(Computer comp, WMI wmi, RegistryPackages registryPackages)
        {
            // find all serial numbers in an array of registry packages objects
            var registryPackagesResults = wmi.FindRegs(registryPackages);
            if (registryPackagesResults == null || !registryPackagesResults.RegPackageWmiRegResultItems.Any())
                return;
            // convert results to list of serial number objects
            var serialNumbers = WmiSerialToSerial(WMI.GetWmiSerialNumbers(registryPackagesResults), comp);
            // exit if no serial numbers returned
            if (serialNumbers == null || !serialNumbers.Any())
                return;
            // append results to serial number list
            comp.SerialNumbers.AddRange(serialNumbers);
        }

        public static void DoScan_FilePackages(Computer comp, WMI wmi, FilePackages filePackages)
        {
            // find all files described by the file packages
            var filePackagesResults = wmi.FindFiles(filePackages.AsWmiFilesToFind(), FindFilesMethod.WmiCimDatafileSearch);
            foreach (var file in filePackagesResults.Files)
                comp.Files.Add(file.AsFileInformation());
            // parse files for serial numbers and add them to serial numbers list
            GetSerialsFromFiles(comp);
        }

        public static void GetSerialsFromFiles(Computer computer)
        {
            if (computer == null || computer.Files == null || !computer.Files.Any())
                return;

            var serialNumbers = new List<SerialNumber>();
            var files = computer.Files.Where(w =>
                w.Publisher.Equals("Autodesk", System.StringComparison.InvariantCultureIgnoreCase) &&
                (w.Description.Equals("LGS Licence Files", System.StringComparison.InvariantCultureIgnoreCase) ||
                 w.Description.Equals("Installer Helper", System.StringComparison.InvariantCultureIgnoreCase)));
            foreach (var file in files)
            {
                if (file.DecodedContents == null)
                    continue;
                if (!file.DecodedContents.Any())
                    continue;
                {
                    foreach (var content in file.DecodedContents)
                    {
                        if (content.DecodedContentType.Equals("AutodeskAdskFlexLicFile",
                            System.StringComparison.InvariantCultureIgnoreCase))
                            continue;
                        {
                            var serialNumber = new SerialNumber()
                            {
                                Publisher = file.Publisher,
                                Description = file.Description,
                                Product = content.Product,
                                Version = content.Version,
                                Type = content.Type,
                                BundleCode = content.BundleCode,
                                ProductCode = content.ProductCode,
                                Serial = content.Serial
                            };
                            if (file.Description.Equals("LGS Licence Files", System.StringComparison.InvariantCultureIgnoreCase))
                                PopulateLgsSerialNumberFromPitFile(computer, serialNumber);
                            serialNumbers.Add(serialNumber);
                        }
                    }
                }
            }

            if (serialNumbers.Any())
            {
                if (computer.SerialNumbers == null)
                    computer.SerialNumbers = new List<SerialNumber>();

                computer.SerialNumbers.AddRange(serialNumbers);
            }
        }

        private static bool PopulateLgsSerialNumberFromPitFile(Computer computer, SerialNumber serial)
        {
            if (computer == null || computer.Files == null || !computer.Files.Any() || serial == null)
                return false;
            var files = computer.Files.Where(w =>
                w.Publisher.Equals("Autodesk", System.StringComparison.InvariantCultureIgnoreCase) &&
                w.Description.Equals("PIT Licence Files", System.StringComparison.InvariantCultureIgnoreCase));
            foreach (var file in files)
            {
                if (file.DecodedContents == null)
                    continue;
                if (!file.DecodedContents.Any())
                    continue;
                {
                    foreach (var content in file.DecodedContents)
                    {
                        if (string.IsNullOrEmpty(content.Product) || string.IsNullOrEmpty(content.Type))
                            continue;
                        if (content.Product.EndsWith(serial.Product,
                            System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (!content.Type.Equals(serial.Type, System.StringComparison.InvariantCultureIgnoreCase) &&
                                !(serial.Type.Equals("STANDALONE", System.StringComparison.InvariantCultureIgnoreCase) &&
                                  content.Type.Equals("MSSA", System.StringComparison.InvariantCultureIgnoreCase)) &&
                                !(serial.Type.Equals("USER", System.StringComparison.InvariantCultureIgnoreCase) &&
                                  content.Type.Equals("STANDALONE", System.StringComparison.InvariantCultureIgnoreCase)))
                                continue;
                            if (!serial.Type.Equals("USER", System.StringComparison.InvariantCultureIgnoreCase))
                            {
                                serial.Serial = content.Serial;
                                serial.BundleCode = content.BundleCode;
                            }
                            serial.ProductCode = content.ProductCode;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private static List<SerialNumber> GetSerialsFromPitFile(Computer computer)
        {
            var serialNumbers = new List<SerialNumber>();
            if (computer == null || computer.Files == null || !computer.Files.Any())
                return serialNumbers;
            var files = computer.Files.Where(w =>
                w.Description.Equals("PIT Licence Files", System.StringComparison.InvariantCultureIgnoreCase));
            foreach (var file in files)
            {
                if (file.DecodedContents == null)
                    continue;
                if (!file.DecodedContents.Any())
                    continue;
                {
                    foreach (var content in file.DecodedContents)
                    {
                        var serialNumber = new SerialNumber()
                        {
                            Description = "PIT Licence Files",
                            Publisher = "Autodesk",
                            Product = content.Product,
                            Version = content.Version,
                            Serial = content.Serial,
                            Type = content.Type,
                            ProductCode = content.ProductCode,
                            BundleCode = content.BundleCode
                        };
                        serialNumbers.Add(serialNumber);
                    }
                }
            }

            return serialNumbers;
        }

        private static List<SerialNumber> WmiSerialToSerial(WmiSerialNumberItems wmiSerialNumberItems, Computer computer)
        {
            var lstSerialNumbers = new List<SerialNumber>();
            foreach (var serial in wmiSerialNumberItems.SerialNumbers)
            {
                if (serial == null)
                    continue;
                var serialNumber = new SerialNumber()
                {
                    Publisher = serial.Publisher,
                    Product = serial.Product,
                    Version = serial.Version,
                    Description = serial.Description,
                    Serial = serial.Serial,
                    Type = serial.Type
                };
                if (!string.IsNullOrEmpty(serial.Process))
                    ProcessWmiSerialNumber(serialNumber, serial.Process, computer);
                lstSerialNumbers.Add(serialNumber);
            }
            return lstSerialNumbers;
        }

        private static void ProcessWmiSerialNumber(SerialNumber serial, string process, Computer computer)
        {
            if (string.IsNullOrEmpty(process))
                return;
            if (process == "PITLookup")
                GetWmiSerialFromPitFile(computer, serial);
        }

        private static void GetWmiSerialFromPitFile(Computer computer, SerialNumber serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber.Type) || string.IsNullOrEmpty(serialNumber.Product))
                return;
            if (computer != null)
            {
                foreach (var file in computer.Files)
                {
                    if (file.DecodedContents == null)
                        continue;

                    var results = (file.DecodedContents.Where(w => w.DecodedContentType.Equals("AutodeskPIT")));

                    foreach (var content in results)
                        if (content.Description.Equals(serialNumber.Product,
                            System.StringComparison.InvariantCultureIgnoreCase) ||
                            content.Description.Equals(serialNumber.Publisher + " " + serialNumber.Product,
                             System.StringComparison.InvariantCultureIgnoreCase) ||
                            content.Product.Equals(serialNumber.Product, System.StringComparison.InvariantCultureIgnoreCase) ||
                            content.Product.Equals(serialNumber.Publisher + " " + serialNumber.Product,
                            System.StringComparison.InvariantCultureIgnoreCase))
                            if (content.Type.Equals(serialNumber.Type,
                             System.StringComparison.InvariantCultureIgnoreCase) ||
                                (content.Type.Equals("MSSA", System.StringComparison.InvariantCultureIgnoreCase) &&
                                 serialNumber.Type.Equals("STANDALONE", System.StringComparison.InvariantCultureIgnoreCase)) ||
                                (content.Type.Equals("STANDALONE", System.StringComparison.InvariantCultureIgnoreCase) &&
                                 serialNumber.Type.Equals("USER", System.StringComparison.InvariantCultureIgnoreCase)))
                            {
                                if (!serialNumber.Type.Equals("USER",
                                    System.StringComparison.InvariantCultureIgnoreCase))
                                {
                                    serialNumber.Serial = content.Serial;
                                    serialNumber.BundleCode = content.BundleCode;
                                }
                                serialNumber.ProductCode = content.ProductCode;
                            }
                }
            }
        }
    }
}
