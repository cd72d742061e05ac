/*
 * Result of a platform authentication call: the user, a numeric response code and a settable
 * session string.
 */
namespace Hmi.Web.Authorization
{
    public interface IPlatformAuthResponse
    {
        IPlatformUser PlatformUser { get; }

        int ResponseCode { get; }

        string SessionInformation { get; set; }
    }
}
