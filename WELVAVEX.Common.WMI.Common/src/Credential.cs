using System;
using System.DirectoryServices.AccountManagement;
using System.Net;
using System.Security;

namespace WELVAVEX.Common.WMI.Common
{
    public class Credential : ICredential
    {
        #region Properties

        public string UserName { get; private set; }
        
        public string Domain { get; private set; }
        
        public string PlainTextPassword { get; private set; }
        
        public SecureString SecurePassword { get; private set; }

        #endregion

        #region Constructors
        public Credential(string username,
            string password)
        {
            UserName = username;
            PlainTextPassword = password;
            SetSecurePassword();
            SplitUserDomain();            
        }
        public Credential(string domain,
            string username,
            string password)
        {
            Domain = domain;
            UserName = username;
            PlainTextPassword = password;
            SetSecurePassword();
            
            if (string.IsNullOrEmpty(Domain))
            {
                SplitUserDomain();
            }            
        }
        #endregion

        #region Methods
        public NetworkCredential GetNetworkCredential()
        {
            return new NetworkCredential(UserName,
                SecurePassword,
                Domain);
        }
        public string GetUserNameWithDomain()
        {
            if (string.IsNullOrEmpty(Domain))
            {
                return UserName;
            }

            if (Domain.Contains(".") && !char.IsNumber(Domain[0]))
            {
                return UserName + "@" + Domain;
            }

            return Domain + "\\" + UserName;
        }
        public bool IsActiveUser()
        {
            if (string.IsNullOrEmpty(UserName))
            {
                return false;
            }

            var activeUserName = Environment.UserName;
            var userDomainName = Environment.UserDomainName;
            var activeUserDnsDomain = Environment.GetEnvironmentVariable("USERDNSDOMAIN");

            return UserName.Equals(activeUserName, StringComparison.InvariantCultureIgnoreCase)
                && (string.Equals(Domain, userDomainName, StringComparison.InvariantCultureIgnoreCase)
                    || string.Equals(Domain, activeUserDnsDomain, StringComparison.InvariantCultureIgnoreCase));
            
        }
        public bool ValidateCredential()
        {
            try
            {
                using (var pc = new PrincipalContext(ContextType.Domain))
                {
                    if (pc.ValidateCredentials(Domain + "\\" + UserName, PlainTextPassword))
                    {
                        return true;
                    }
                }
            }
            catch (PrincipalServerDownException)
            {
                // no domain controller (e.g. a workgroup computer): the local accounts below
            }

            using (var pc = new PrincipalContext(ContextType.Machine))
            {
                var user = string.Empty;
                if (string.IsNullOrEmpty(Domain))
                {
                    user = UserName;
                }
                else
                {
                    user = Domain + "\\" + UserName;
                }
                
                if (pc.ValidateCredentials(user, PlainTextPassword))
                {
                    return true;
                }
            }

            return false;
        }
        private void SplitUserDomain()
        {
            if (string.IsNullOrEmpty(UserName))
            {
                return;
            }

            if (UserName.Contains("@"))
            {
                var userAndDomain = UserName.Split(new[] { '@' });
                if (userAndDomain.Length == 2)
                {
                    UserName = userAndDomain[0];
                    Domain = userAndDomain[1];
                    return;
                }
            }

            if (!UserName.Contains("\\"))
            {
                return;
            }

            var domainAndUser = UserName.Split(new[] { '\\' });
            if (domainAndUser.Length != 2)
            {
                return;
            }

            UserName = domainAndUser[1];
            Domain = domainAndUser[0];
        }
        private void SetSecurePassword()
        {
            if (string.IsNullOrEmpty(PlainTextPassword))
            {
                return;
            }

            SecurePassword = new SecureString();
            foreach (var c in PlainTextPassword)
            {
                SecurePassword.AppendChar(c);
            }
        }
        #endregion
    }
}
