using System.Collections.Generic;

namespace WELVAVEX.Common.WMI.Common
{
    /// <summary>
    /// A SQL Server instance as described by the SqlServiceAdvancedProperty WMI class
    /// </summary>
    public class WmiRegSql
    {
        /// <summary>
        /// Service name, e.g. MSSQLSERVER or MSSQL$INSTANCE
        /// </summary>
        public string InstanceName { get; set; }
        public string InstallPath { get; set; }
        public string DataPath { get; set; }
        public string Edition { get; set; }
        public string Version { get; set; }
        public string ServicePack { get; set; }
        public string LanguageCode { get; set; }
        public bool IsClustered { get; set; }
    }

    public class WmiRegSqls
    {
        public List<WmiRegSql> SqlInstances { get; set; }
        public WmiRegSqls()
        {
            SqlInstances = new List<WmiRegSql>();
        }
    }
}
