// Stand-in for System.DirectoryServices.AccountManagement.PrincipalContext and ContextType on non-Windows hosts.
// A Domain context validates credentials by binding to the LDAP server of SCANWIN_LDAP_SERVER as the account
// (DOMAIN\user by sAMAccountName, user@domain by userPrincipalName); see DirectoryServer.cs and stubs/README.md.
// A Domain context needs a reachable directory server, else its constructor throws PrincipalServerDownException.
// A Machine context stands for the local Windows account database (SAM), which the stand-in host does not have:
// it holds no accounts, so it refuses every credential. Only the members ScanWin calls.
using System.DirectoryServices;
using System.Runtime.InteropServices;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine = 0,
        Domain = 1
    }

    public class PrincipalContext : IDisposable
    {
        private readonly ContextType _contextType;
        private bool _disposed;

        public PrincipalContext(ContextType contextType)
        {
            _contextType = contextType;

            if (contextType == ContextType.Domain)
            {
                try
                {
                    using (DirectoryServer.Connect(null, null))
                    {
                    }
                }
                catch (COMException ex)
                {
                    throw new PrincipalServerDownException(ex.Message);
                }
            }
        }

        /// <summary>
        /// True when the directory accepts the user name and password; a wrong or empty password is refused.
        /// </summary>
        public bool ValidateCredentials(string userName, string password)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(PrincipalContext));
            }

            if (_contextType == ContextType.Machine || string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                return false;
            }

            try
            {
                using (DirectoryServer.Connect(userName, password))
                {
                    return true;
                }
            }
            catch (COMException ex) when (ex.ErrorCode == DirectoryServer.E_LOGON_FAILURE)
            {
                return false;
            }
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }

    public class PrincipalServerDownException : Exception
    {
        public PrincipalServerDownException(string message) : base(message)
        {
        }
    }
}
