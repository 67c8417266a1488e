using System.Collections.Generic;
using WELVAVEX.Utilities.ScanWin.Common.Model;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public interface IDataStore
    {
        /// <summary>
        /// Full path of the data store file (its checksum is the same path + ".md5")
        /// </summary>
        string DATASTORE { get; }

        List<Computer> Computers { get; }

        /// <summary>
        /// Finds a computer by its WMI name, its discovery name or (failing those) its IP address
        /// </summary>
        /// <returns>the stored computer or null</returns>
        Computer GetComputer(string discoveryName, string wmiName, string ipAddress);

        /// <summary>
        /// Replaces the matching stored computer with this one, or adds it
        /// </summary>
        void AddComputer(Computer computer);

        /// <summary>
        /// Removes computers not scanned in the number of days
        /// </summary>
        /// <returns>Number of computers removed</returns>
        int RemoveOldComputers(int days);

        /// <summary>
        /// Removes computers that have never been successfully scanned
        /// </summary>
        /// <returns>Number of computers removed</returns>
        int RemoveNonScannedComputers();

        /// <summary>
        /// Saves the data store and its checksum
        /// </summary>
        void SaveDataStore();
    }
}
