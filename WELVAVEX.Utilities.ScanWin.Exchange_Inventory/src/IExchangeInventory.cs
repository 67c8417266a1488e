using System.Collections.Generic;

namespace WELVAVEX.Utilities.ScanWin.Exchange_Inventory
{
    public interface IExchangeInventory
    {
        /// <summary>
        /// Exposed as a List, so callers can change its contents.
        /// </summary>
        List<ExchangeServer> ExchangeServers { get; }

        void InventoryExchangeServers();
    }
}
