namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public interface IScanResult
    {
        /// <summary>
        /// Nullable so a type with no recorded result differs from a failed one; SetScanResult
        /// stores only true or false.
        /// </summary>
        bool? GetScanResult(ScanResult.ScanType type);
        void SetScanResult(ScanResult.ScanType type, bool result);
        bool MandatoryScanSuccess { get; }
    }
}
