namespace WELVAVEX.Common.WMI.Common
{
    /// <summary>
    /// A registry value to read from a registry key
    /// </summary>
    public class RegProperty
    {
        #region Properties

        /// <summary>
        /// Name of the registry value
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Name the value is reported under, the value name when not given
        /// </summary>
        public string ResultName { get; set; }
        /// <summary>
        /// How to decode the value once read
        /// </summary>
        public Enums.RegDecode DecodeMethod { get; set; }

        #endregion

        #region Constructors
        public RegProperty(string name)
            : this(name, name, Enums.RegDecode.None)
        {
        }
        public RegProperty(string name,
            string resultName,
            Enums.RegDecode decodeMethod)
        {
            Name = name;
            ResultName = string.IsNullOrEmpty(resultName) ? name : resultName;
            DecodeMethod = decodeMethod;
        }
        #endregion
    }
}
