// Stand-in for the domain controller that System.DirectoryServices and System.DirectoryServices.AccountManagement
// reach on Windows (Active Directory), for non-Windows hosts: every LDAP:// path and every Domain PrincipalContext is
// handed on, through System.DirectoryServices.Protocols, to the LDAP server named by the environment variable
// SCANWIN_LDAP_SERVER (host:port; stubs/ldap's slapd). See stubs/README.md.
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;

namespace System.DirectoryServices
{
    internal static class DirectoryServer
    {
        #region Constants

        internal const string ServerVariable = "SCANWIN_LDAP_SERVER";

        // ADSI's HRESULTs for the failures the stand-in reports
        internal const int E_LOGON_FAILURE = unchecked((int)0x8007052E);
        private const int E_SERVER_NOT_OPERATIONAL = unchecked((int)0x8007203A);
        private const int E_NO_SUCH_OBJECT = unchecked((int)0x80072030);

        // LDAP result codes (RFC 4511)
        private const int LDAP_NO_SUCH_OBJECT = 32;
        private const int LDAP_INVALID_CREDENTIALS = 49;

        private const string SYNTAX_GENERALIZED_TIME = "1.3.6.1.4.1.1466.115.121.1.24";
        private const string SYNTAX_INTEGER = "1.3.6.1.4.1.1466.115.121.1.27";

        #endregion

        private static readonly object _schemaLock = new object();
        private static Dictionary<string, string> _syntaxes; // attribute name -> syntax OID (or "LargeInteger")

        #region Connection

        /// <summary>
        /// Opens a connection to the directory bound as the given account (anonymous without a user name).
        /// A user name is DOMAIN\user, user@domain (UPN), user or a DN; a wrong password throws as ADSI does.
        /// </summary>
        internal static LdapConnection Connect(string username, string password)
        {
            var connection = Open();
            try
            {
                if (string.IsNullOrEmpty(username))
                {
                    connection.AuthType = AuthType.Anonymous;
                    connection.Bind();
                    return connection;
                }

                var dn = FindAccountDn(username);
                if (dn == null || string.IsNullOrEmpty(password))
                    throw LogonFailure();

                connection.AuthType = AuthType.Basic;
                connection.Bind(new NetworkCredential(dn, password));
                return connection;
            }
            catch (LdapException ex)
            {
                connection.Dispose();
                throw ex.ErrorCode == LDAP_INVALID_CREDENTIALS ? LogonFailure() : ServerNotOperational(ex);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The DN of an account: DOMAIN\user is looked up by sAMAccountName, user@domain by userPrincipalName.
        /// Anonymous may search accounts (and nothing else) on the stand-in.
        /// </summary>
        internal static string FindAccountDn(string username)
        {
            if (username.Contains("="))
                return username;

            string filter;
            if (username.Contains("\\"))
                filter = "(sAMAccountName=" + Escape(username.Substring(username.IndexOf('\\') + 1)) + ")";
            else if (username.Contains("@"))
                filter = "(userPrincipalName=" + Escape(username) + ")";
            else
                filter = "(sAMAccountName=" + Escape(username) + ")";

            using (var connection = Connect(null, null))
            {
                var baseDn = ReadRootDse(connection, "defaultNamingContext");
                var response = (SearchResponse)connection.SendRequest(new SearchRequest(baseDn, filter, Protocols.SearchScope.Subtree, "1.1"));
                return response.Entries.Count == 1 ? response.Entries[0].DistinguishedName : null;
            }
        }

        internal static string ReadRootDse(LdapConnection connection, string attribute)
        {
            var response = (SearchResponse)connection.SendRequest(new SearchRequest("", "(objectClass=*)", Protocols.SearchScope.Base, attribute));
            if (response.Entries.Count == 0 || response.Entries[0].Attributes[attribute] == null)
                return null;

            return (string)response.Entries[0].Attributes[attribute][0];
        }

        private static LdapConnection Open()
        {
            var server = Environment.GetEnvironmentVariable(ServerVariable);
            if (string.IsNullOrEmpty(server))
                throw ServerNotOperational(null);

            var host = server;
            var port = 389;
            var colon = server.LastIndexOf(':');
            if (colon > 0)
            {
                host = server.Substring(0, colon);
                port = int.Parse(server.Substring(colon + 1), CultureInfo.InvariantCulture);
            }

            var connection = new LdapConnection(new LdapDirectoryIdentifier(host, port));
            connection.SessionOptions.ProtocolVersion = 3;
            connection.SessionOptions.ReferralChasing = ReferralChasingOptions.None;
            connection.Timeout = TimeSpan.FromSeconds(30);
            return connection;
        }

        private static string Escape(string value)
        {
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        #endregion

        #region Paths

        /// <summary>
        /// Splits an ADsPath (LDAP://server/DN, LDAP://server, LDAP://DN) into its server and DN parts.
        /// </summary>
        internal static void ParsePath(string path, out string server, out string dn)
        {
            var rest = path ?? string.Empty;
            if (rest.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase))
                rest = rest.Substring(7);

            var slash = rest.IndexOf('/');
            if (slash >= 0)
            {
                server = rest.Substring(0, slash);
                dn = rest.Substring(slash + 1);
            }
            else if (rest.Contains("="))
            {
                server = string.Empty;
                dn = rest;
            }
            else
            {
                server = rest;
                dn = string.Empty;
            }
        }

        internal static string MakePath(string server, string dn)
        {
            return string.IsNullOrEmpty(server) ? "LDAP://" + dn : "LDAP://" + server + "/" + dn;
        }

        #endregion

        #region Errors

        internal static Exception LogonFailure()
        {
            return new COMException("The user name or password is incorrect.", E_LOGON_FAILURE);
        }

        internal static Exception Translate(DirectoryOperationException ex)
        {
            if ((int)ex.Response.ResultCode == LDAP_NO_SUCH_OBJECT)
                return new COMException("There is no such object on the server.", E_NO_SUCH_OBJECT);

            return new COMException(ex.Message, ex);
        }

        private static Exception ServerNotOperational(Exception inner)
        {
            return new COMException("The server is not operational. (" + ServerVariable + "=" +
                Environment.GetEnvironmentVariable(ServerVariable) + (inner == null ? ")" : "): " + inner.Message), E_SERVER_NOT_OPERATIONAL);
        }

        #endregion

        #region Values

        /// <summary>
        /// An attribute's values typed by the schema's syntax, as ADSI gives them: INTEGER as int, AD's Large-Integer
        /// as long, GeneralizedTime as DateTime (UTC), all else (the rest ScanWin reads) string.
        /// </summary>
        internal static object[] GetValues(DirectoryAttribute attribute)
        {
            var syntax = GetSyntax(attribute.Name);
            var strings = attribute.GetValues(typeof(string));
            var values = new object[strings.Length];
            for (var i = 0; i < strings.Length; i++)
            {
                var text = (string)strings[i];
                switch (syntax)
                {
                    case SYNTAX_INTEGER:
                        values[i] = int.Parse(text, CultureInfo.InvariantCulture);
                        break;
                    case "LargeInteger":
                        values[i] = long.Parse(text, CultureInfo.InvariantCulture);
                        break;
                    case SYNTAX_GENERALIZED_TIME:
                        values[i] = DateTime.ParseExact(text.TrimEnd('Z'), new[] { "yyyyMMddHHmmss", "yyyyMMddHHmmss.f", "yyyyMMddHHmmss.fff" },
                            CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                        break;
                    default:
                        values[i] = text;
                        break;
                }
            }
            return values;
        }

        private static string GetSyntax(string attribute)
        {
            lock (_schemaLock)
            {
                if (_syntaxes == null)
                    _syntaxes = ReadSchema();
            }

            string syntax;
            return _syntaxes.TryGetValue(attribute, out syntax) ? syntax : null;
        }

        /// <summary>
        /// Reads the attribute types of the server's subschema: name -> syntax (one given by SUP only, such as cn, is a string).
        /// </summary>
        private static Dictionary<string, string> ReadSchema()
        {
            var syntaxes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            using (var connection = Connect(null, null))
            {
                var subschema = ReadRootDse(connection, "subschemaSubentry");
                var response = (SearchResponse)connection.SendRequest(new SearchRequest(subschema, "(objectClass=subschema)", Protocols.SearchScope.Base, "attributeTypes"));
                foreach (string definition in response.Entries[0].Attributes["attributeTypes"].GetValues(typeof(string)))
                {
                    var tokens = definition.Replace("(", " ( ").Replace(")", " ) ").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var names = new List<string>();
                    string syntax = null;
                    for (var i = 0; i < tokens.Length - 1; i++)
                    {
                        switch (tokens[i])
                        {
                            case "NAME":
                                for (var j = i + 1; j < tokens.Length && (tokens[j] == "(" || tokens[j].StartsWith("'")); j++)
                                {
                                    if (tokens[j] != "(")
                                        names.Add(tokens[j].Trim('\''));
                                }
                                break;
                            case "SYNTAX":
                                syntax = tokens[i + 1].Split('{')[0];
                                break;
                            case "X-AD-SYNTAX":
                                syntax = tokens[i + 1].Trim('\'');
                                break;
                        }
                    }

                    foreach (var name in names)
                    {
                        if (syntax != null)
                            syntaxes[name] = syntax;
                    }
                }
            }

            return syntaxes;
        }

        #endregion
    }
}
