namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class SystemInfo
    {
        public bool? UEFI { get; set; }
        public bool ShouldSerializeUEFI()
        {
            return UEFI != null;
        }
        public bool? UEFIBoot { get; set; }
        public bool ShouldSerializeUEFIBoot()
        {
            return UEFIBoot != null;
        }
        public bool? SecureBoot { get; set; }
        public bool ShouldSerializeSecureBoot()
        {
            return SecureBoot != null;
        }
    }
}
