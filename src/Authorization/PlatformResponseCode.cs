/*
 * Outcome codes for platform sign-in. Zero marks a valid user, positive values specific refusals,
 * and negative values unknown or unimplemented paths.
 */
namespace Hmi.Web.Authorization
{
    public enum PlatformResponseCode
    {
        ValidUser = 0,
        InvalidCredentials = 1,
        SystemUnavailable = 2,
        NoSuchUser = 3,
        MfaRequired = 4,
        InvalidMfaCredentials = 5,
        WindowsUserProhibited = 6,
        UnknownFailure = -1,
        NotImplemented = -2,
    }
}
