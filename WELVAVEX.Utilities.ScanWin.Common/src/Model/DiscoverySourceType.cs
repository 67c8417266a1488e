namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public enum DiscoverySourceType { Unknown, SingleComputer, ComputersFile, ActiveDirectory, IPRange, ExchangeServer, Exchange = ExchangeServer }

}
