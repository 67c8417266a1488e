namespace WELVAVEX.Utilities.ScanWin.Common
{
    public class Error
    {
        public string Source { get; set; }
        public string Message { get; set; }
    }

}
