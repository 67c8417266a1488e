using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Logger.Serilog;
using WELVAVEX.Common.Prefetch;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.WMI;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Common.WMI.Common.Enums;
using WELVAVEX.Utilities.ScanWin.Common;
using WELVAVEX.Utilities.ScanWin.Data_Store;
using WELVAVEX.Utilities.ScanWin.Common.Model.Enums;
using WELVAVEX.Common.Logger.Model;

namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    /// <summary>
    /// Single-operation contract for a WMI network inventory run; the outcome is reported as an
    /// error count, so zero means no errors occurred.
    /// </summary>
    public interface IInventory
    {
        /// <summary>
        /// Performs inventory of a network via WMI
        /// </summary>
        /// <returns>Number of errors occurred</returns>
        int PerformInventory();
    }
}
