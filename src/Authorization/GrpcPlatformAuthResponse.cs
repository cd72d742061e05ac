using Framework.Web.Types.Authorization;

namespace Hmi.Web.Authorization
{
  /// <inheritdoc />
  public class GrpcPlatformAuthResponse : IPlatformAuthResponse
  {
    /// <inheritdoc />
    public IPlatformUser PlatformUser { get; set; }

    /// <inheritdoc />
    public int ResponseCode { get; set; }

    /// <inheritdoc />
    public string SessionInformation { get; set; }
  }
}
