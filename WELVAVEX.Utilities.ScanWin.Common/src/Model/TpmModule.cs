namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class TpmModule
    {
        public string Manufacturer { get; set; }
        public string Version { get; set; }
        public string Spec { get; set; }
        public bool? IsPresent { get; set; }
        public bool ShouldSerializeIsPresent()
        {
            return IsPresent != null;
        }
        public bool? IsActivated { get; set; }
        public bool ShouldSerializeIsActivated()
        {
            return IsActivated != null;
        }
        public bool? IsEnabled { get; set; }
        public bool ShouldSerializeIsEnabled()
        {
            return IsEnabled != null;
        }
        public bool? IsOwned { get; set; }
        public bool ShouldSerializeIsOwned()
        {
            return IsOwned != null;
        }
    }
}
