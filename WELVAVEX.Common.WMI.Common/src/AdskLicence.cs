using Newtonsoft.Json;

namespace WELVAVEX.Common.WMI.Common
{
    /// <summary>
    /// Data shape for licence JSON read or written with Newtonsoft.Json. The C# names can change
    /// freely, but each JsonProperty key must match the JSON exactly.
    /// </summary>
    public class AdskLicence
    {
        [JsonProperty("feature_id")]
        public string FeatureId { get; set; }

        [JsonProperty("def_prod_key")]
        public string DefProdKey { get; set; }

        [JsonProperty("def_prod_ver")]
        public string DefProdVer { get; set; }

        [JsonProperty("sel_prod_key")]
        public string SelProdKey { get; set; }

        [JsonProperty("sel_prod_ver")]
        public string SelProdVer { get; set; }

        /// <summary>
        /// A missing "lic_method" key deserializes to 0, not null.
        /// </summary>
        [JsonProperty("lic_method")]
        public int LicMethod { get; set; }

        [JsonProperty("supported_lic_methods")]
        public int[] SupportedLicMethods { get; set; }

        [JsonProperty("lic_servers")]
        public string[] LicServers { get; set; }

        [JsonProperty("serial_number_sa")]
        public string SerialNumberSa { get; set; }

        [JsonProperty("serial_number_nw")]
        public string SerialNumberNw { get; set; }

        [JsonProperty("def_prod_code")]
        public string DefProdCode { get; set; }

        [JsonProperty("sel_prod_code")]
        public string SelProdCode { get; set; }

        [JsonProperty("authorize_succ")]
        public bool AuthorizeSucc { get; set; }

        [JsonProperty("background")]
        public string Background { get; set; }

        /// <summary>
        /// Each colour channel is a nested object of the form {"value": n}, not a bare number.
        /// </summary>
        [JsonProperty("highlight")]
        public Highlight Highlight { get; set; }
    }

    public class Highlight
    {
        [JsonProperty("red")]
        public ColorValue Red { get; set; }

        [JsonProperty("green")]
        public ColorValue Green { get; set; }

        [JsonProperty("blue")]
        public ColorValue Blue { get; set; }

        [JsonProperty("alpha")]
        public ColorValue Alpha { get; set; }
    }

    public class ColorValue
    {
        [JsonProperty("value")]
        public int Value { get; set; }
    }

}
