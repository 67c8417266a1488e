using System;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class SqlInstance
    {
        public string InstanceName { get; set; }
        public string Version { get; set; }
        public string ServicePack { get; set; }
        public string Edition { get; set; }
        public string InstallPath { get; set; }
        public string DataPath { get; set; }
        public bool IsClustered { get; set; }
        public string LanguageCode { get; set; }
        public string ProductNameFromVersion
        {
            get
            {
                var productName = string.Empty;
                if (string.IsNullOrEmpty(Version)) return "SQL Server (Unknown)";
                if (Version.Length < 4) return "SQL Server (Unknown) v" + Version;
                switch (Version.Substring(0, 4))
                {
                    case "16.0":
                        productName = "SQL Server 2022";
                        break;
                    case "15.0":
                        productName = "SQL Server 2019";
                        break;
                    case "14.0":
                        productName = "SQL Server 2017";
                        break;
                    case "13.0":
                    case "13.1":
                    case "13.2":
                        productName = "SQL Server 2016";
                        break;
                    case "12.0":
                    case "12.1":
                    case "12.2":
                    case "12.3":
                        productName = "SQL Server 2014";
                        break;
                    case "11.0":
                    case "11.1":
                    case "11.2":
                    case "11.3":
                    case "11.4":
                        productName = "SQL Server 2012";
                        break;
                    case "10.5":
                        productName = "SQL Server 2008 R2";
                        break;
                    case "10.0":
                    case "10.1":
                    case "10.2":
                    case "10.3":
                    case "10.4":
                        productName = "SQL Server 2008";
                        break;
                    case "9.0.":
                    case "9.1.":
                    case "9.2.":
                    case "9.3.":
                    case "9.4.":
                        productName = "SQL Server 2005";
                        break;
                    case "8.0.":
                    case "8.1.":
                    case "8.2.":
                    case "8.3.":
                    case "8.4.":
                        productName = "SQL Server 2000";
                        break;
                    case "7.0.":
                    case "7.1.":
                    case "7.2.":
                    case "7.3.":
                    case "7.4.":
                        productName = "SQL Server 7.0";
                        break;
                    case "6.5.":
                        productName = "SQL Server 6.5";
                        break;
                    case "6.0.":
                        productName = "SQL Server 6.0";
                        break;
                    default:
                        productName = "SQL Server (Unknown) v" + Version;
                        break;
                }
                return productName;
            }
        }
        public DateTime ScanDate { get; set; }
        public override string ToString()
        {
            return "Microsoft " + ProductNameFromVersion + " " + Edition;
        }
    }
}
