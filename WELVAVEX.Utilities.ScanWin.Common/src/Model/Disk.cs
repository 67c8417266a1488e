namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class Disk
    {
        public string Device { get; set; }
        public string Serial { get; set; }
        public ulong Size { get; set; }
        public ulong Free { get; set; }
        public bool? IsBoot { get; set; }

        public bool ShouldSerializeIsBoot()
        {
            return IsBoot != null;
        }
    }
}
