/*
 * Authenticates web users through GrpcPlatformAuthorizationProvider and turns its numeric response
 * codes into AuthorizationResult values. Login by user name and password, or by validation code,
 * and lookup by identity id all pass through BuildCachedAuthorizationResult. That method adds
 * fully authorized responses to _userCache and expires the rest. Successful responses also replace
 * the current user's session information through AuthorizationSupport, and identity-id lookups
 * later read that value back to key the cache and the platform call.
 */
using System;
using System.Security;
using System.Security.Principal;
using Framework.Dependencies;
using Framework.Web.Types.Authorization;

namespace Hmi.Web.Authorization
{
  /// <summary>
  /// Registered as a singleton, so the instance field _userCache is shared by every call the
  /// factory routes here.
  /// </summary>
  [FactoryProductionTarget( typeof( IWebAuthorizationProvider ), Lifetime = FactoryTargetLifetime.Singleton )]
  public class WebAuthorizationProvider : DebugTracer, IWebAuthorizationProvider
  {
    public WebAuthorizationProvider()
      : base( "Session" )
    {
    }

    public AuthorizationResult GetWebUser( string userName, SecureString password )
    {
      Debug($"GetWebUser(user) => {userName}");

      // A null platform response is replaced by an UnknownFailure response, so the result is a
      // failure and never dereferences null.
      var platformAuthResponse = new GrpcPlatformAuthorizationProvider().GetStandardUser( userName, password ) ?? new GrpcPlatformAuthResponse {
        ResponseCode = (int) PlatformResponseCode.UnknownFailure
      };

      // Caches only a valid user that needs no validation code; any other outcome expires the
      // cache entry.
      var result = BuildCachedAuthorizationResult( platformAuthResponse );

      Debug( "Login", result );

      return result;
    }

    public AuthorizationResult GetWebUser( string identityId )
    {
      if ( string.IsNullOrWhiteSpace( identityId ) ) {
        // An empty or whitespace id yields a NoSuchUser result without contacting the platform.
        return BuildAuthorizationResult( PlatformResponseCode.NoSuchUser );
      }

      var sessionInformation = AuthorizationSupport.GetCurrentUserSessionInformation();

      // On a cache hit the result is built from the cached user without a platform call, and the
      // stored session information is left as it is.
      if ( _userCache.TryGetDeferredUser( sessionInformation, out var platformUser ) ) {
        return new AuthorizationResult {
          IsValidUser = true,
          ValidationCodeRequired = false,
          AuthorizedUser = PlatformUserToWebUser( platformUser ),
          SessionInformation = sessionInformation
        };
      }

      // On a cache miss the platform is asked with the current session information, and its answer
      // is cached or expired as for a login.
      var platformAuthResponse = new GrpcPlatformAuthorizationProvider().GetUser( sessionInformation, identityId ) ?? new GrpcPlatformAuthResponse {
        ResponseCode = (int) PlatformResponseCode.UnknownFailure
      };

      return BuildCachedAuthorizationResult( platformAuthResponse );
    }

    public AuthorizationResult GetWebUser( string identityId, bool allowCache )
    {
      if ( !allowCache ) {
        // Passes Expire a response carrying only the current session information, before the
        // lookup runs.
        _userCache.Expire( new GrpcPlatformAuthResponse { SessionInformation = AuthorizationSupport.GetCurrentUserSessionInformation() } );
      }

      return GetWebUser( identityId );
    }

    public AuthorizationResult GetWebUserByValidationCode( string identityId, string validationCode )
    {
      var platformAuthorizationProvider = new GrpcPlatformAuthorizationProvider();
      var platformAuthResponse = platformAuthorizationProvider.GetWebUserByValidationCode( identityId, validationCode ) ?? new GrpcPlatformAuthResponse {
        ResponseCode = (int) PlatformResponseCode.UnknownFailure
      };

      return BuildCachedAuthorizationResult( platformAuthResponse );
    }

    private AuthorizationResult BuildAuthorizationResult( PlatformResponseCode responseCode )
    {
      // Only failure codes are allowed because the response built here has no user; ValidUser
      // would pass a null PlatformUser to PlatformUserToWebUser.
      if ( responseCode == PlatformResponseCode.ValidUser || responseCode == PlatformResponseCode.MfaRequired ) {
        throw new InvalidOperationException( $"Cannot generate authorization result with response code: {responseCode}" );
      }

      var platformAuthResponse = new GrpcPlatformAuthResponse {
        ResponseCode = (int) responseCode,
        SessionInformation = string.Empty,
        PlatformUser = null
      };

      return BuildAuthorizationResult( platformAuthResponse );
    }

    private AuthorizationResult BuildCachedAuthorizationResult( IPlatformAuthResponse platformAuthResponse )
    {
      var result = BuildAuthorizationResult( platformAuthResponse );

      // MfaRequired sets IsValidUser but also ValidationCodeRequired, so it is not cached until
      // GetWebUserByValidationCode succeeds.
      if ( result.IsValidUser && !result.ValidationCodeRequired ) {
        _userCache.Add( platformAuthResponse );
      }
      else {
        _userCache.Expire( platformAuthResponse );
      }

      return result;
    }

    private AuthorizationResult BuildAuthorizationResult( IPlatformAuthResponse platformAuthResponse )
    {
      // Starts as a failure; only the ValidUser and MfaRequired cases change these fields.
      var result = new AuthorizationResult {
        IsValidUser = false,
        ValidationCodeRequired = false,
        SessionInformation = string.Empty,
        AuthorizedUser = null
      };

      var responseCode = (PlatformResponseCode) platformAuthResponse.ResponseCode;

      // Set for every code; ValidUser and MfaRequired get null.
      result.FailureMessage = GetResponseCodeFailureMessage( responseCode );

      switch ( responseCode ) {
        case PlatformResponseCode.ValidUser:
          result.IsValidUser = true;
          result.AuthorizedUser = PlatformUserToWebUser( platformAuthResponse.PlatformUser );
          result.SessionInformation = platformAuthResponse.SessionInformation;
          // Stores the new session information for the current user, and GetWebUser(identityId)
          // later reads it back.
          AuthorizationSupport.ReplaceCurrentUserSessionInformation( platformAuthResponse.SessionInformation );
          break;
        case PlatformResponseCode.MfaRequired:
          result.ValidationCodeRequired = true;
          // No AuthorizedUser is set; the caller must finish with a validation code.
          result.IsValidUser = true;
          result.SessionInformation = platformAuthResponse.SessionInformation;
          AuthorizationSupport.ReplaceCurrentUserSessionInformation( platformAuthResponse.SessionInformation );
          break;
        case PlatformResponseCode.NotImplemented:
        case PlatformResponseCode.UnknownFailure:
        case PlatformResponseCode.InvalidCredentials:
        case PlatformResponseCode.SystemUnavailable:
        case PlatformResponseCode.NoSuchUser:
        case PlatformResponseCode.InvalidMfaCredentials:
        case PlatformResponseCode.WindowsUserProhibited:
          break;
        default:
          // Unknown codes keep the failure result, whose FailureMessage is "UNKNOWN_RESPONSE".
          Debug( $"Unrecognized response code: {responseCode}" );
          break;
      }

      return result;
    }

    public bool IsValidIdentityId( string identityId )
    {
      // Only null and empty fail here; a whitespace-only id passes, while GetWebUser(string)
      // answers it with NoSuchUser.
      return !string.IsNullOrEmpty( identityId );
    }

    public bool AreEqual( IWebUser webUserA, IWebUser webUserB )
    {
      // A null user is never equal, not even to another null.
      if ( webUserA == null || webUserB == null ) {
        return false;
      }

      return AreEqual( AuthorizationSupport.IdentityId( webUserA ), AuthorizationSupport.IdentityId( webUserB ) );
    }

    public bool AreEqual( string identityIdA, string identityIdB )
    {
      if ( string.IsNullOrEmpty( identityIdA ) || string.IsNullOrEmpty( identityIdB ) ) {
        return false;
      }

      // Case-insensitive; two empty or null ids are not equal.
      return identityIdA.Equals( identityIdB, StringComparison.InvariantCultureIgnoreCase );
    }

    public AuthorizationResult GetWebUser( WindowsIdentity windowsIdentity )
    {
      return GetWebUser( windowsIdentity, true );
    }

    public AuthorizationResult GetWebUser( WindowsIdentity windowsIdentity, bool allowCache )
    {
      // Windows identities always get a NotImplemented failure; allowCache is ignored and nothing
      // is cached or expired.
      return BuildAuthorizationResult( PlatformResponseCode.NotImplemented );
    }

    public static SecureString GetCredentials( string identityId )
    {
      // Null throws; an empty id is passed on to the platform with the current session
      // information.
      if ( identityId == null ) {
        throw new ArgumentNullException( nameof(identityId) );
      }

      var sessionInformation = AuthorizationSupport.GetCurrentUserSessionInformation();

      return new GrpcPlatformAuthorizationProvider().GetSessionPassword( sessionInformation, identityId );
    }

    public static IPlatformUser GetPlatformUser( IWebUser webUser )
    {
      if ( webUser == null ) {
        return null;
      }

      // Rebuilds a platform user from a web user, taking Id from the identity that
      // PlatformUserToWebUser sets.
      return new GrpcPlatformUser {
        Id = AuthorizationSupport.IdentityId( webUser ),
        DisplayName = webUser.DisplayName,
        FullyQualifiedName = webUser.FullyQualifiedName,
        Privileges = webUser.Privileges
      };
    }

    private static IWebUser PlatformUserToWebUser( IPlatformUser platformUser )
    {
      // The identity's Name carries the platform user id, and IsAuthenticated is always true; a
      // null platformUser throws.
      return new WebUser( platformUser.Privileges ) {
        DisplayName = platformUser.DisplayName,
        FullyQualifiedName = platformUser.FullyQualifiedName,
        Identity = new WebIdentity {
          IsAuthenticated = true,
          Name = platformUser.Id,
          AuthenticationType = "TBD"
        }
      };
    }

    private static string GetResponseCodeFailureMessage( PlatformResponseCode responseCode )
    {
      switch ( responseCode ) {
        case PlatformResponseCode.ValidUser: return null;
        case PlatformResponseCode.InvalidCredentials: return "INVALID_CREDENTIALS";
        case PlatformResponseCode.SystemUnavailable: return "SYSTEM_UNAVAILABLE";
        case PlatformResponseCode.NoSuchUser: return "NO_SUCH_USER";
        case PlatformResponseCode.MfaRequired: return null;
        case PlatformResponseCode.InvalidMfaCredentials: return "INVALID_MFA_CREDENTIALS";
        case PlatformResponseCode.NotImplemented: return "NOT_IMPLEMENTED";
        case PlatformResponseCode.WindowsUserProhibited: return "AD_NOT_PERMITTED";
        case PlatformResponseCode.UnknownFailure: return "UNKNOWN_FAILURE";
        // Any code not listed, including values the enum does not name, maps to
        // "UNKNOWN_RESPONSE".
        default: return "UNKNOWN_RESPONSE";
      }
    }

    private readonly WebAuthorizationUserCache _userCache = new WebAuthorizationUserCache();
  }
}
