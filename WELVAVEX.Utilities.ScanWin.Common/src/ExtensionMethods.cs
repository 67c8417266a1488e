using System;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.Common
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Whether a publisher name (or an event message naming the manufacturer) is one of the included publishers
        /// </summary>
        /// <param name="value">publisher name, e.g. "Autodesk, Inc.", or an MsiInstaller event message</param>
        /// <returns>true if an included publisher is named within the value</returns>
        public static bool IsIncludedPublisher(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            return StringConsts.INCLUDED_PUBLISHERS.Any(p => value.Contains(p, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Whether an environment variable name belongs to the included publishers: the FlexLM licence variables
        /// (*_LICENSE_FILE, *_LICENSE_SERVER) that Scan_FlexLM reads, and the publishers' own variables
        /// </summary>
        /// <param name="name">environment variable name</param>
        public static bool IsIncludedPublisherEnvironmentVariable(this string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            if (StringConsts.INCLUDED_ENVIRONMENT_VARIABLE_SUFFIXES.Any(s => name.EndsWith(s, StringComparison.InvariantCultureIgnoreCase)))
                return true;

            return StringConsts.INCLUDED_ENVIRONMENT_VARIABLE_PREFIXES.Any(p => name.StartsWith(p, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
