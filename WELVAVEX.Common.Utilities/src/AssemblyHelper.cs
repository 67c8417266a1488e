using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace WELVAVEX.Common.Utilities.Helpers
{
    public static class AssemblyHelper
    {
        #region Version
        /// <summary>
        /// Version of the assembly that calls this method
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCallingAssemblyVersion()
        {
            var version = Assembly.GetCallingAssembly().GetName().Version;
            return version == null ? string.Empty : version.ToString();
        }
        #endregion

        #region Path
        /// <summary>
        /// Folder the running program's assemblies are loaded from
        /// </summary>
        public static string GetExecutingAssemblyPath()
        {
            var location = Assembly.GetExecutingAssembly().Location;
            if (string.IsNullOrEmpty(location))
            {
                // single file publish: assemblies have no location of their own
                return AppContext.BaseDirectory;
            }

            return Path.GetDirectoryName(location);
        }
        #endregion
    }
}
