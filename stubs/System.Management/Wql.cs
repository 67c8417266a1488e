// Stand-in for System.Management (WMI) on non-Windows hosts, reading the machine files in $SCANWIN_WMI_MACHINES
// (stubs/README.md). This file: the WQL parser and evaluator (SELECT list|* FROM class [WHERE condition]).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    internal sealed class WqlQuery
    {
        #region Fields
        // kinds: i identifier/keyword, s string, n number, o comparison operator, p punctuation, e end
        private static readonly Regex Tokens = new Regex(@"\G\s*(?:(?<i>[A-Za-z_]\w*)|(?<n>[+-]?\d+(?:\.\d+)?)"
            + @"|(?<s>'(?:[^'\\]|\\.)*'|""(?:[^""\\]|\\.)*"")|(?<o><=|>=|<>|!=|[=<>])|(?<p>[(),*])|(?<e>$))", RegexOptions.Singleline);
        private readonly List<(char Kind, string Text)> tokens = new List<(char Kind, string Text)>();
        private int position;

        internal string ClassName { get; private set; }
        internal List<string> Select { get; private set; }   // null for *
        internal Func<Func<string, object>, bool> Where { get; private set; }
        #endregion

        #region Parser
        internal static WqlQuery Parse(string text)
        {
            var query = new WqlQuery();
            for (var match = Tokens.Match(text ?? ""); query.tokens.LastOrDefault().Kind != 'e'; match = match.NextMatch())
            {
                var group = match.Success ? match.Groups.Cast<Group>().Skip(1).First(g => g.Success) : throw Invalid();
                query.tokens.Add((group.Name[0], group.Value));
            }

            query.Expect('i', "SELECT");
            if (!query.Accept('p', "*"))
            {
                query.Select = new List<string> { query.Expect('i') };
                while (query.Accept('p', ","))
                {
                    query.Select.Add(query.Expect('i'));
                }
            }

            query.Expect('i', "FROM");
            query.ClassName = query.Expect('i');
            query.Where = query.Accept('i', "WHERE") ? query.Or() : null;
            query.Expect('e');
            return query;
        }

        // OR binds looser than AND
        private Func<Func<string, object>, bool> Or(bool and = false)
        {
            var left = and ? Unary() : Or(true);
            while (Accept('i', and ? "AND" : "OR"))
            {
                var first = left;
                var second = and ? Unary() : Or(true);
                left = and ? get => first(get) && second(get) : get => first(get) || second(get);
            }

            return left;
        }

        private Func<Func<string, object>, bool> Unary()
        {
            if (Accept('i', "NOT"))
            {
                var inner = Unary();
                return get => !inner(get);
            }

            if (Accept('p', "("))
            {
                var inner = Or();
                Expect('p', ")");
                return inner;
            }

            var left = Operand(out var leftIsNull);
            if (Accept('i', "IS"))
            {
                var isNot = Accept('i', "NOT");
                Expect('i', "NULL");
                return get => (left(get) == null) != isNot;
            }

            var negate = Accept('i', "NOT");
            if (negate || Accept('i', "LIKE"))
            {
                if (negate)
                {
                    Expect('i', "LIKE");
                }

                var like = LikeRegex(Unescape(Expect('s')));
                return get => left(get) is object value && !(value is Array) && like.IsMatch(Text(value)) != negate;
            }

            var op = Expect('o');
            var right = Operand(out var rightIsNull);
            if (leftIsNull || rightIsNull)
            {
                // "= NULL" and "<> NULL" act as IS NULL and IS NOT NULL
                var operand = leftIsNull ? right : left;
                var wantNull = op == "=" || (op == "<>" || op == "!=" ? false : throw Invalid());
                return get => (operand(get) == null) == wantNull;
            }

            return get => Compare(left(get), right(get)) is int result && (op == "=" ? result == 0 : op == "<" ? result < 0
                : op == ">" ? result > 0 : op == "<=" ? result <= 0 : op == ">=" ? result >= 0 : result != 0);
        }

        // a property, a string or number, TRUE, FALSE or NULL
        private Func<Func<string, object>, object> Operand(out bool isNull)
        {
            var (kind, text) = tokens[position++];
            var word = kind == 'i' ? text.ToUpperInvariant() : null;
            isNull = word == "NULL";
            object constant = kind == 's' ? Unescape(text) : kind == 'n' ? decimal.Parse(text, CultureInfo.InvariantCulture)
                : word == "TRUE" ? true : word == "FALSE" ? false : kind == 'i' ? null : throw Invalid();
            return kind == 'i' && constant == null && !isNull ? get => get(text) : get => constant;
        }

        private bool Accept(char kind, string text = null)
        {
            var token = tokens[position];
            var found = token.Kind == kind && (text == null || token.Text.Equals(text, StringComparison.OrdinalIgnoreCase));
            position += found ? 1 : 0;
            return found;
        }

        private string Expect(char kind, string text = null)
        {
            return Accept(kind, text) ? tokens[position - 1].Text : throw Invalid();
        }

        // WQL escapes in a literal: \\ is one backslash, \' and \" a quote; any other escape is an error
        private static string Unescape(string literal)
        {
            return Regex.Replace(literal.Substring(1, literal.Length - 2), @"\\(.)",
                m => "\\'\"".Contains(m.Groups[1].Value) ? m.Groups[1].Value : throw Invalid(), RegexOptions.Singleline);
        }
        #endregion

        #region Evaluation
        // % any run, _ one character, [abc] [a-z] [^abc] a set; everything else literal, case-insensitive
        private static Regex LikeRegex(string pattern)
        {
            var regex = new StringBuilder("^");
            for (var i = 0; i < pattern.Length; i++)
            {
                var end = pattern[i] == '[' && i + 2 <= pattern.Length ? pattern.IndexOf(']', i + 2) : -1;
                if (pattern[i] == '[')
                {
                    regex.Append('[');
                    for (var j = i + 1; j < (end > 0 ? end : throw Invalid()); j++)
                    {
                        var c = pattern[j];
                        regex.Append(char.IsLetterOrDigit(c) || c == '-' || (c == '^' && j == i + 1) ? c.ToString() : Regex.Escape(c.ToString()));
                    }

                    regex.Append(']');
                    i = end;
                }
                else
                {
                    regex.Append(pattern[i] == '%' ? ".*" : pattern[i] == '_' ? "." : Regex.Escape(pattern[i].ToString()));
                }
            }

            return new Regex(regex.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        }

        // numbers compare as numbers (the other side read as a number), anything else as case-insensitive text
        private static int? Compare(object left, object right)
        {
            if (left == null || right == null || left is Array || right is Array)
            {
                return null;
            }

            if ((IsNumber(left) || IsNumber(right)) && Number(left) is decimal x && Number(right) is decimal y)
            {
                return x.CompareTo(y);
            }

            return string.Compare(Text(left), Text(right), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsNumber(object value)
        {
            var code = Type.GetTypeCode(value.GetType());
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }

        private static decimal? Number(object value)
        {
            return value is bool flag ? (flag ? 1 : 0) : IsNumber(value) ? Convert.ToDecimal(value, CultureInfo.InvariantCulture)
                : decimal.TryParse(Text(value), NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : (decimal?)null;
        }

        private static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static ManagementException Invalid()
        {
            return new ManagementException(ManagementStatus.InvalidQuery);
        }
        #endregion
    }
}
