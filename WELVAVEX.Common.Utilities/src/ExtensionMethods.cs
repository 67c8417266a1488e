using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace WELVAVEX.Common.Utilities.Helpers
{
    public static class ExtensionMethods
    {
        #region Names
        /// <summary>
        /// Host name of a fully qualified domain name ("pc1.corp.example" gives "pc1"); IP addresses stay whole
        /// </summary>
        public static string HostFromFqdn(this string fqdn)
        {
            if (string.IsNullOrEmpty(fqdn) || IPAddress.TryParse(fqdn, out _))
            {
                return fqdn;
            }

            var dot = fqdn.IndexOf('.');
            return dot > 0 ? fqdn.Substring(0, dot) : fqdn;
        }

        /// <summary>
        /// DNS domain of a distinguished name ("CN=PC1,OU=Sales,DC=corp,DC=example" gives "corp.example")
        /// </summary>
        public static string GetDomainFromDn(this string distinguishedName)
        {
            if (string.IsNullOrEmpty(distinguishedName))
            {
                return distinguishedName;
            }

            var domainComponents = distinguishedName.Split(',')
                .Select(x => x.Trim())
                .Where(x => x.StartsWith("DC=", StringComparison.InvariantCultureIgnoreCase))
                .Select(x => x.Substring(3));

            return string.Join(".", domainComponents);
        }
        #endregion

        #region Types
        /// <summary>
        /// Whether the type is an array whose elements can be read as T (an object[] for IsArrayOf&lt;object&gt;)
        /// </summary>
        public static bool IsArrayOf<T>(this Type type)
        {
            return type != null && type.IsArray && typeof(T[]).IsAssignableFrom(type);
        }
        #endregion

        #region Characters
        /// <summary>
        /// Removes the characters outside printable ASCII (keeping tabs and line breaks)
        /// </summary>
        public static string RemoveExtendedCharacters(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var result = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                if ((c >= ' ' && c <= '~') || c == '\t' || c == '\r' || c == '\n')
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Removes the characters XML 1.0 does not allow
        /// </summary>
        public static string RemoveInvalidXMLCharacters(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var result = new StringBuilder(value.Length);
            for (var i = 0; i < value.Length; i++)
            {
                if (XmlConvert.IsXmlChar(value[i]))
                {
                    result.Append(value[i]);
                }
                else if (i + 1 < value.Length && XmlConvert.IsXmlSurrogatePair(value[i + 1], value[i]))
                {
                    result.Append(value[i]).Append(value[i + 1]);
                    i++;
                }
            }

            return result.ToString();
        }
        #endregion

        #region Parse
        /// <summary>
        /// True/False, 1/0, Yes/No; null when the value is none of them
        /// </summary>
        public static bool? ParseBool(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            value = value.Trim();
            if (bool.TryParse(value, out var result))
            {
                return result;
            }

            if (value == "1" || value.Equals("yes", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            if (value == "0" || value.Equals("no", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            return null;
        }

        /// <summary>
        /// The whole number in the value, or null when it is not one
        /// </summary>
        public static int? ParseInt(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            return int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var result)
                ? result
                : (int?)null;
        }

        /// <summary>
        /// The enum member named by the value (ignoring case), or the default when it names none
        /// </summary>
        public static T ToEnum<T>(this string value, T defaultValue) where T : struct, Enum
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultValue;
            }

            return Enum.TryParse(value.Trim(), true, out T result) && Enum.IsDefined(typeof(T), result)
                ? result
                : defaultValue;
        }
        #endregion

        #region Paths
        /// <summary>
        /// Guesses whether a (Windows) path names a folder: it ends with a separator, or its last part has no extension
        /// </summary>
        public static bool IsDirectoryGuess(this string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            path = path.Trim();
            if (path.EndsWith("\\") || path.EndsWith("/"))
            {
                return true;
            }

            var lastPart = path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            return !lastPart.Contains('.');
        }
        #endregion

        #region Collections
        /// <summary>
        /// Splits the items into lists of at most size items, in order
        /// </summary>
        public static IEnumerable<List<T>> Batch<T>(this IEnumerable<T> source, int size)
        {
            if (source == null)
            {
                yield break;
            }

            var batch = new List<T>();
            foreach (var item in source)
            {
                batch.Add(item);
                if (size > 0 && batch.Count >= size)
                {
                    yield return batch;
                    batch = new List<T>();
                }
            }

            if (batch.Any())
            {
                yield return batch;
            }
        }

        /// <summary>
        /// Whether the list holds the value, compared the given way
        /// </summary>
        public static bool Contains(this IEnumerable<string> list, string value, StringComparison comparison)
        {
            return list != null && list.Any(x => string.Equals(x, value, comparison));
        }
        #endregion
    }
}
