using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security;
using System.Security.Principal;
using Framework.Dependencies;
using Framework.Web.Types.Authorization;
using Framework.Web.Types.Logging;
using GenericGrpcStandard.Client;
using GenericGrpcStandard.Interfaces;
using Google.Protobuf;
using Hmi.Web.Communications;
using Protobuf.Authentication;
using TypesCommon.Models.Generic;

namespace Hmi.Web.Authorization
{
  /// <summary>
  /// Provider class used to interact with the Engine API to perform Authentication
  /// </summary>
  public class GrpcPlatformAuthorizationProvider : IPlatformAuthorizationProvider
  {
    /// <summary>
    /// The logger
    /// </summary>
    private IWebLogger _logger;

    /// <summary>
    /// The generic client
    /// </summary>
    private IGenericClient _genericClient;

    /// <summary>
    /// Initializes a new instance of the <see cref="GrpcPlatformAuthorizationProvider"/> class.
    /// </summary>
    public GrpcPlatformAuthorizationProvider()
    : this(new Logger(nameof(GrpcPlatformAuthorizationProvider)).Instance, new GenericClient())
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GrpcPlatformAuthorizationProvider"/> class.
    /// </summary>
    /// <param name="logger">
    /// The logger.
    /// </param>
    /// <param name="genericClient">
    /// The generic client.
    /// </param>
    public GrpcPlatformAuthorizationProvider(
      IWebLogger logger,
      IGenericClient genericClient)
    {
      _logger = logger;
      _genericClient = genericClient;
    }

    /// <summary>
    /// Authenticates a user against the local PASDA data base
    /// </summary>
    /// <param name="userName">
    /// The users name
    /// </param>
    /// <param name="password">
    /// The users password
    /// </param>
    /// <returns>
    /// All of the users information from Polaris if they loged in successfully
    /// </returns>
    public IPlatformAuthResponse GetStandardUser(string userName, SecureString password)
    {
      // Strict and Windows sign-ins share one path and differ only in the AuthenticationType sent
      // to the service.
      return AuthenticateUser(AuthenticationType.Strict, userName, password);
    }

    /// <summary>
    /// Authenticates a user against the local windows AD
    /// </summary>
    /// <param name="userName">
    /// The users name
    /// </param>
    /// <param name="password">
    /// The users password
    /// </param>
    /// <returns>
    /// All of the users information from Polaris if they logged in successfully
    /// </returns>
    public IPlatformAuthResponse GetWindowsUser(string userName, SecureString password)
    {
      return AuthenticateUser(AuthenticationType.Windows, userName, password);
    }

    /// <summary>
    /// Authenticates a user against the local windows AD
    /// </summary>
    /// <param name="windowsIdentity">
    ///   <see cref="WindowsIdentity"/> A collection of information about the user
    /// </param>
    /// <returns>
    /// All of the users information from Polaris if they logged in successfully
    /// </returns>
    public IPlatformAuthResponse GetWindowsUser(WindowsIdentity windowsIdentity)
    {
      // This provider does not support this feature.
      return DefaultResponse();
    }

    /// <summary>
    /// Get an authenticated user by their validation code
    /// </summary>
    /// <param name="id">
    /// The user id
    /// </param>
    /// <param name="twoFactorAuthenticationCode">
    /// The authentication code provided by the identity provider
    /// </param>
    /// <returns>
    /// All of the users information from Polaris if they logged in successfully
    /// </returns>
    public IPlatformAuthResponse GetWebUserByValidationCode(string id, string twoFactorAuthenticationCode)
    {
      // This provider does not support this feature.
      return DefaultResponse();
    }

    /// <summary>
    /// Get user information
    /// </summary>
    /// <param name="sessionInformation">
    /// The user session information token
    /// </param>
    /// <param name="id">
    /// The user id
    /// </param>
    /// <returns>
    /// All of the users information from Polaris if they logged in successfully
    /// </returns>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "ex")]
    public IPlatformAuthResponse GetUser(string sessionInformation, string id)
    {
      // Null request means not logged in
      if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(sessionInformation))
      {
        // No point trying as they are definitely not logged in
        return DefaultResponse();
      }

      // Create request
      var request = new AuthenticationByTokenRequest
      {
        Token = sessionInformation,
        User = id
      };

      // Any failure of the call or of mapping the reply, such as a null Privileges list, ends in
      // the default response; only the exception message is logged.
      try
      {
        // Send request
        var response = this._genericClient.Invoke<AuthenticationByTokenRequest, AuthenticationResp>(
          GarnovexWebServiceClientChannel.Instance.ClientChannel,
          "AuthenticationService",
          "AuthenticateByToken",
          request);

        var grpcPlatformUser = new GrpcPlatformUser
        {
          Id = response.Id,
          DisplayName = response.DisplayName,
          FullyQualifiedName = response.FullyQualifiedName,
          Privileges = response.Privileges.ToArray(),
        };

        // CreateResponse still rejects a reply with no id or no privileges, so a successful call
        // can yield the failure code.
        return CreateResponse(grpcPlatformUser, response.SessionInformation);
      }
      catch (Exception ex)
      {
        _logger.LogDebug(null, $"An error occurred getting user information. - {ex.Message}");
      }
      finally
      {
        // Clearing the local only drops this reference; the token string itself stays in memory
        // until collected.
        request = null;
      }

      return DefaultResponse();
    }

    /// <summary>
    /// Get the user password
    /// </summary>
    /// <param name="sessionInformation">
    /// The user session information token
    /// </param>
    /// <param name="identityId">
    /// The identity Id
    /// </param>
    /// <returns>
    /// The password if successful, null otherwise
    /// </returns>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    public SecureString GetSessionPassword(string sessionInformation, string identityId)
    {
      // Unlike GetUser, null arguments throw here instead of returning an empty result.
      if (sessionInformation == null)
      {
        throw new ArgumentNullException(nameof(sessionInformation));
      }

      if (identityId == null)
      {
        throw new ArgumentNullException(nameof(identityId));
      }

      var request = new PasswordRequest
      {
        Token = sessionInformation,
        UserId = identityId
      };

      PasswordResponse response = null;

      try
      {
        // Send request
        response = this._genericClient.Invoke<PasswordRequest, PasswordResponse>(
          GarnovexWebServiceClientChannel.Instance.ClientChannel,
          "AuthenticationService",
          "GetUserPassword",
          request);

        // An unsuccessful reply and any exception both end in null, so callers cannot tell a
        // refusal from a transport failure.
        if (response.Success)
        {
          // The password bytes go straight into a SecureString; no plain string copy is made here.
          return response.Password.ToByteArray().ToSecureString();
        }
      }
      catch
      {
      }
      finally
      {
        request = null;
        response = null;
      }

      return null;
    }

    /// <summary>
    /// Performs the nuts and bolts of the authentication process
    /// </summary>
    /// <param name="authenticationType">
    /// The type of authentication we are trying to perform such as strict or windows
    /// </param>
    /// <param name="userName">
    /// The users name
    /// </param>
    /// <param name="password">
    /// The users password
    /// </param>
    /// <returns>
    /// All of the users information from PASDA if they logged in successfully
    /// </returns>
    [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "ex")]
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private IPlatformAuthResponse AuthenticateUser(AuthenticationType authenticationType, string userName, SecureString password)
    {
      // A blank name returns before the password is read or any request is sent.
      if (string.IsNullOrWhiteSpace(userName))
      {
        return DefaultResponse();
      }

      // Create request
      var request = new AuthenticationRequest
      {
        AuthenticationType = authenticationType,
        User = userName
      };

      try
      {
        // The password is exposed only inside this callback; the bytes are copied into the request
        // so they outlive it.
        var isPasswordValid = password.Process(
          pwd =>
          {
            // An empty password is refused locally and never sent to the service.
            if (pwd.Length == 0)
            {
              return false;
            }

            request.Password = ByteString.CopyFrom(pwd);
            return true;
          });

        if (!isPasswordValid)
        {
          return DefaultResponse();
        }

        // Send request
        var response = this._genericClient.Invoke<AuthenticationRequest, AuthenticationResp>(
          GarnovexWebServiceClientChannel.Instance.ClientChannel,
          "AuthenticationService",
          "Authenticate",
          request);

        var grpcPlatformUser = new GrpcPlatformUser
        {
          Id = response.Id,
          DisplayName = response.DisplayName,
          FullyQualifiedName = response.FullyQualifiedName,
          Privileges = response.Privileges.ToArray(),
        };

        return CreateResponse(grpcPlatformUser, response.SessionInformation);
      }
      catch (Exception ex)
      {
        _logger.LogDebug(null, $"An error occurred authenticating user. - {ex.Message}");
      }
      finally
      {
        request = null;
      }

      return DefaultResponse();
    }

    /// <summary>
    /// Create a non-default response
    /// </summary>
    /// <param name="user">
    /// The platform user
    /// </param>
    /// <param name="sessionInformation">
    /// The session information
    /// </param>
    /// <returns>
    /// The response.
    /// </returns>
    private static IPlatformAuthResponse CreateResponse(GrpcPlatformUser user, string sessionInformation)
    {
      // A user with no privileges is treated as a failed sign-in, not as a signed-in user with no
      // rights.
      if (user == null || string.IsNullOrEmpty(user.Id) || !user.Privileges.Any())
      {
        return DefaultResponse();
      }

      // ValidUser marks success; every failure path uses InvalidCredentials with a null user.
      return new GrpcPlatformAuthResponse
      {
        PlatformUser = user,
        ResponseCode = (int)PlatformResponseCode.ValidUser,
        SessionInformation = sessionInformation
      };
    }

    /// <summary>
    /// Provides the default response for all calls so we never leak system information
    /// </summary>
    /// <returns>
    /// The default response
    /// </returns>
    private static IPlatformAuthResponse DefaultResponse()
    {
      // Every failure returns this same shape so callers learn nothing about why sign-in failed.
      return new GrpcPlatformAuthResponse
      {
        PlatformUser = null,
        ResponseCode = (int)PlatformResponseCode.InvalidCredentials
      };
    }
  }
}
