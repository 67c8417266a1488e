namespace WELVAVEX.Utilities.ScanWin.Common
{
    public class EnvironmentVariable
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
