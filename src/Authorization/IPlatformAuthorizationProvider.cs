using System.Security;
using System.Security.Principal;

namespace Hmi.Web.Authorization
{
    /// <summary>
    /// Sign-in operations. Each one returns a response whose code tells success apart from the
    /// reason for failure.
    /// </summary>
    public interface IPlatformAuthorizationProvider
    {
        /// <summary>
        /// Gets the standard user.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <returns>Result of the authorization and user properties if applicable.</returns>
        IPlatformAuthResponse GetStandardUser(string userName, SecureString password);

        /// <summary>
        /// Gets the windows user.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <returns>Result of the authorization and user properties if applicable.</returns>
        IPlatformAuthResponse GetWindowsUser(string userName, SecureString password);

        /// <summary>
        /// Gets the windows user.
        /// </summary>
        /// <param name="windowsIdentity">The windows identity.</param>
        /// <returns>Result of the authorization and user properties if applicable.</returns>
        IPlatformAuthResponse GetWindowsUser(WindowsIdentity windowsIdentity);

        /// <summary>
        /// Gets the user based on the Id if user and the supplied MFA validate code
        /// </summary>
        /// <param name="id">The identity identifier</param>
        /// <param name="twoFactorAuthenticationCode">The validation code</param>
        /// <returns>Result of the authorizationL and user properties if applicable.</returns>
        IPlatformAuthResponse GetWebUserByValidationCode(string id, string twoFactorAuthenticationCode);

        /// <summary>
        /// Gets the user based on a valid session information and user Id.
        /// </summary>
        /// <param name="sessionInformation">The LDAP information encrypted by the MDSCore.</param>
        /// <param name="id">The identifier, in this case, the user name.</param>
        /// <returns>Result of the authorization and user properties, if applicable.</returns>
        IPlatformAuthResponse GetUser(string sessionInformation, string id);

        /// <summary>
        /// Gets the password for the user with the input identity from the session information string.
        /// </summary>
        /// <param name="sessionInformation">The session information.</param>
        /// <param name="identityId">The user's identity Id.</param>
        /// <returns>SecureString version of the password.</returns>
        SecureString GetSessionPassword(string sessionInformation, string identityId);
    }
}
