namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    public sealed class UninstallLanguage
    {
        public string Language { get; set; }
        public string Product { get; set; }
        public string Version { get; set; }
        public string LanguageCode { get; set; }
        public string Manufacturer { get; set; }
        public string Action { get; set; }
    }
}
