namespace WELVAVEX.Utilities.ScanWin.Common
{
    public static class StringConsts
    {
        #region Publishers

        /// <summary>
        /// Publishers whose software, usage, install logs and licences are inventoried (matched within a publisher name or an event message)
        /// </summary>
        public static readonly string[] INCLUDED_PUBLISHERS =
        {
            "Autodesk",
            "Siemens",
            "UGS Corp",
            "Unigraphics",
            "Mentor Graphics",
            "Flexera",
            "Macrovision",
            "Globetrotter"
        };

        #endregion

        #region Environment Variables

        /// <summary>
        /// FlexLM licence variables, e.g. ADSKFLEX_LICENSE_FILE, LM_LICENSE_FILE, SPLM_LICENSE_SERVER
        /// </summary>
        public static readonly string[] INCLUDED_ENVIRONMENT_VARIABLE_SUFFIXES =
        {
            "_LICENSE_FILE",
            "_LICENSE_SERVER"
        };

        /// <summary>
        /// Variables of the included publishers' products, e.g. ADSK_CLM_WPAD_PROXY_CHECK, UGII_BASE_DIR, SPLM_SHOW_PROCESS
        /// </summary>
        public static readonly string[] INCLUDED_ENVIRONMENT_VARIABLE_PREFIXES =
        {
            "ADSK",
            "AUTODESK",
            "SIEMENS",
            "SPLM",
            "UGII",
            "UGS",
            "MGLS"
        };

        #endregion

        #region FlexLM Vendor Daemons

        public static readonly string[] AUTODESK_VENDOR_DAEMONS =
        {
            "adskflex"
        };

        public static readonly string[] SIEMENS_VENDOR_DAEMONS =
        {
            "ugslmd",
            "saltd",
            "cdlmd",
            "eds_id10",
            "eds_id11",
            "esplmd",
            "lms",
            "mgcld",
            "mtid",
            "rchtech",
            "rlm",
            "sdrc_sec",
            "selmd",
            "tecno",
            "uglmd",
            "vistagy",
            "vpdaemon04",
            "vpdaemon05",
            "vpdaemon06",
            "mgc",
            "ugs",
            "siemens"
        };

        #endregion
    }
}
