using System.Security.Principal;

namespace Hmi.Web.Authorization
{
  /// <summary>
  /// The identity for the web application.
  /// </summary>
  public class WebIdentity : IIdentity
  {
    /// <summary>
    /// Gets the Name of the identity.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets the Authentication type.
    /// </summary>
    public string AuthenticationType { get; set; }

    /// <summary>
    /// Gets whether this identity is Authenticated.
    /// </summary>
    public bool IsAuthenticated { get; set; }
  }
}
