using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class ScanResult : IScanResult
    {
        private readonly Dictionary<ScanType, bool?> _scanResults;

        private static readonly IReadOnlyCollection<ScanType> AllScanTypes = (ScanType[]) System.Enum.GetValues(typeof(ScanType));

        public ScanResult()
        {
            _scanResults = new Dictionary<ScanType, bool?>();
            foreach (var type in AllScanTypes)
                _scanResults[type] = null;
        }

        private static readonly ISet<ScanType> MandatoryScans = new HashSet<ScanType>
        {
            ScanType.HardwareScan,
            ScanType.SoftwareInstallScan,
            ScanType.SqlServerScan
        };

        public bool MandatoryScanSuccess
        {
            get
            {
                return MandatoryScans.All(scan => _scanResults[scan] == true);
            }
        }

        public enum ScanType
        {
            HardwareScan,
            SoftwareInstallScan,
            AntiVirusScan,
            EnvironmentVariableScan,
            FilePackageScan,
            FlexLMScan,
            RegistryScan,
            RunningProcessesScan,
            SerialNumberScan,
            SiemensFileCollectionScan,
            SoftwareLastUsedScan,
            SoftwareLogScan,
            SqlServerScan,
            // the names WmiInventoryScan uses
            Hardware = HardwareScan,
            SoftwareInstalls = SoftwareInstallScan,
            AntiVirus = AntiVirusScan,
            EnvironmentVariable = EnvironmentVariableScan,
            FilePackage = FilePackageScan,
            FlexLm = FlexLMScan,
            FileRegistry = RegistryScan,
            RunningProcess = RunningProcessesScan,
            SerialNumber = SerialNumberScan,
            SoftwareLastUsed = SoftwareLastUsedScan,
            SoftwareLog = SoftwareLogScan,
            SqlServerEdition = SqlServerScan
        }

        public void SetScanResult(ScanType type, bool result)
        {
            _scanResults[type] = result;
        }

        public bool? GetScanResult(ScanType type)
        {
            return _scanResults[type];
        }
    }
}
