namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class CpuInfo
    {
        public string Manufacturer { get; set; }
        public string Description { get; set; }
        public int? AddressWidth { get; set; }
        public bool ShouldSerializeAddressWidth()
        {
            return AddressWidth != null;
        }
        public int? Architecture { get; set; }
        public bool ShouldSerializeArchitecture()
        {
            return Architecture != null;
        }
        public int? Family { get; set; }
        public bool ShouldSerializeFamily()
        {
            return Family != null;
        }
        public int? Model { get; set; }
        public bool ShouldSerializeModel()
        {
            return Model != null;
        }
        public int? Stepping { get; set; }
        public bool ShouldSerializeStepping()
        {
            return Stepping != null;
        }
        public int? PlatformSpecfic { get; set; }
        public bool ShouldSerializePlatformSpecfic()
        {
            return PlatformSpecfic != null;
        }
    }
}
