using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WELVAVEX.Common.Utilities.Helpers
{
    /// <summary>
    /// Parses a whole command line (its first word is the program) into switches and their values:
    /// -switch value, /switch value and bare flags.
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
                if (TryGetSwitch(word, out var name))
                {
                    currentSwitch = name;
                    if (!parameters.ContainsKey(name))
                    {
                        parameters.Add(name, new List<string>());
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

        private static bool TryGetSwitch(string word, out string name)
        {
            name = word.Length > 1 && (word.StartsWith("-") || word.StartsWith("/")) ? word.Substring(1) : null;

            // "/name", but not a path such as "/tmp/file"
            return name != null && (!word.StartsWith("/") || name.IndexOfAny(new[] { '/', '\\' }) < 0);
        }
        #endregion
    }
}
