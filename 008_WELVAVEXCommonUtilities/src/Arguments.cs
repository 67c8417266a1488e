using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WELVAVEX.Common.Utilities.Helpers
{
    /// <summary>
    /// Parses a whole command line (its first word is the program) into switches and their values:
    /// -switch value, --switch value, /switch value, -switch=value, /switch:value and bare flags.
    /// Values in double quotes may hold spaces; switch names ignore case.
    /// </summary>
    public class Arguments
    {
        #region Private Members...
        private readonly Dictionary<string, List<string>> parameters =
            new Dictionary<string, List<string>>(StringComparer.InvariantCultureIgnoreCase);
        #endregion

        #region Constructor...
        public Arguments(string commandLine)
        {
            string currentSwitch = null;

            // the first word is the program itself
            foreach (var word in SplitCommandLine(commandLine).Skip(1))
            {
                if (TryGetSwitch(word, out var name, out var value))
                {
                    currentSwitch = name;
                    if (!parameters.ContainsKey(name))
                    {
                        parameters.Add(name, new List<string>());
                    }

                    if (value != null)
                    {
                        parameters[name].Add(value);
                        currentSwitch = null;
                    }
                }
                else if (currentSwitch != null)
                {
                    parameters[currentSwitch].Add(word);
                }
            }
        }
        #endregion

        #region Public Methods...
        /// <summary>
        /// Whether the switch was given (with or without a value)
        /// </summary>
        public bool Exists(string name)
        {
            return parameters.ContainsKey(name);
        }

        /// <summary>
        /// First value given to the switch, or null when it has none
        /// </summary>
        public string First(string name)
        {
            return parameters.TryGetValue(name, out var values) ? values.FirstOrDefault() : null;
        }
        #endregion

        #region Private Methods...
        private static List<string> SplitCommandLine(string commandLine)
        {
            var words = new List<string>();
            if (string.IsNullOrEmpty(commandLine))
            {
                return words;
            }

            var word = new StringBuilder();
            var inQuotes = false;
            var hasWord = false;
            foreach (var c in commandLine)
            {
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    hasWord = true;
                }
                else if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    if (hasWord)
                    {
                        words.Add(word.ToString());
                        word.Clear();
                        hasWord = false;
                    }
                }
                else
                {
                    word.Append(c);
                    hasWord = true;
                }
            }

            if (hasWord)
            {
                words.Add(word.ToString());
            }

            return words;
        }

        private static bool TryGetSwitch(string word, out string name, out string value)
        {
            name = null;
            value = null;

            string rest;
            if (word.StartsWith("--"))
            {
                rest = word.Substring(2);
            }
            else if (word.StartsWith("-") || word.StartsWith("/"))
            {
                rest = word.Substring(1);
            }
            else
            {
                return false;
            }

            // a switch starts with a letter or '?' ("-1" is a value)
            if (rest.Length == 0 || !(char.IsLetter(rest[0]) || rest[0] == '?'))
            {
                return false;
            }

            var separator = rest.IndexOfAny(new[] { '=', ':' });
            name = separator > 0 ? rest.Substring(0, separator) : rest;
            value = separator > 0 ? rest.Substring(separator + 1) : null;

            // "/name" or "/name:value", but not a path such as "/tmp/file"
            return !word.StartsWith("/") || name.IndexOfAny(new[] { '/', '\\' }) < 0;
        }
        #endregion
    }
}
