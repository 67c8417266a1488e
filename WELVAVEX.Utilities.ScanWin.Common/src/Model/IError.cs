using WELVAVEX.Utilities.ScanWin.Common.Model.Enums;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public interface IError
    {
        SwLogLevel Level { get; set; }
        string Source { get; set; }
        string Message { get; set; }
    }
}
