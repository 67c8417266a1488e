using System.Security;

namespace WELVAVEX.Common.WMI.Common
{
    /// <summary>
    /// Credential exposed through IWmi.Credential; offers the password both as a plain string and
    /// as a SecureString.
    /// </summary>
    public interface ICredential
    {

        string Domain { get; }
        string PlainTextPassword { get; }
        SecureString SecurePassword { get; }
        string UserName { get; }

        System.Net.NetworkCredential GetNetworkCredential();
        string GetUserNameWithDomain();
        bool IsActiveUser();
        bool ValidateCredential();
    }
}
