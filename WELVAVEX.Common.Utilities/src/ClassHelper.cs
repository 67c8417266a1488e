using System;

namespace WELVAVEX.Common.Utilities.Helpers
{
    public static class ClassHelper
    {
        #region Hash Codes
        /// <summary>
        /// Combines the hash codes of the given values. Strings are hashed ignoring case,
        /// as the comparers that use this compare them ignoring case.
        /// </summary>
        public static int QuickHashCode(params object[] values)
        {
            var hash = new HashCode();
            if (values == null)
            {
                return hash.ToHashCode();
            }

            foreach (var value in values)
            {
                if (value is string text)
                {
                    hash.Add(text, StringComparer.InvariantCultureIgnoreCase);
                }
                else
                {
                    hash.Add(value);
                }
            }

            return hash.ToHashCode();
        }
        #endregion
    }
}
