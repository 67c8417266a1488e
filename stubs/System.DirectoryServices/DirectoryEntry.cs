// Stand-in for System.DirectoryServices.DirectoryEntry (an ADSI object of Active Directory) on non-Windows hosts:
// the object an LDAP:// path names, read from the LDAP server of SCANWIN_LDAP_SERVER (see DirectoryServer.cs and
// stubs/README.md). Only the members ScanWin calls.
using System.DirectoryServices.Protocols;

namespace System.DirectoryServices
{
    public class DirectoryEntry : IDisposable
    {
        private PropertyCollection _properties;

        #region Properties

        internal string Path { get; private set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The object's attributes, read from the directory on first use (bound as Username/Password, else anonymous).
        /// </summary>
        public PropertyCollection Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = Load();
                }
                return _properties;
            }
        }

        #endregion

        #region Constructors

        public DirectoryEntry(string path)
        {
            Path = path;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The DN the path names: "rootDSE" is the root DSE (""), a path without a DN names the domain (defaultNamingContext).
        /// </summary>
        internal string GetDistinguishedName(LdapConnection connection)
        {
            DirectoryServer.ParsePath(Path, out _, out var dn);
            if (dn.Equals("rootDSE", StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }

            if (dn.Length == 0)
            {
                return DirectoryServer.ReadRootDse(connection, "defaultNamingContext");
            }

            return dn;
        }

        private PropertyCollection Load()
        {
            using (var connection = DirectoryServer.Connect(Username, Password))
            {
                var dn = GetDistinguishedName(connection);

                // the root DSE's attributes are operational ones: ask for those as well
                var attributes = dn.Length == 0 ? new[] { "*", "+" } : new[] { "*" };
                try
                {
                    var response = (SearchResponse)connection.SendRequest(new SearchRequest(dn, "(objectClass=*)", Protocols.SearchScope.Base, attributes));
                    return new PropertyCollection(response.Entries[0]);
                }
                catch (DirectoryOperationException ex)
                {
                    throw DirectoryServer.Translate(ex);
                }
            }
        }

        public void Dispose()
        {
            _properties = null;
        }

        #endregion
    }
}
