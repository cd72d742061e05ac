using System.Collections.Generic;
using Framework.Web.Types.Authorization;

namespace Hmi.Web.Authorization
{
  /// <inheritdoc />
  public class GrpcPlatformUser : IPlatformUser
  {
    /// <inheritdoc />
    public string Id { get; set; }

    /// <inheritdoc />
    public string DisplayName { get; set; }

    /// <inheritdoc />
    public string FullyQualifiedName { get; set; }

    /// <inheritdoc />
    public IReadOnlyCollection<string> Privileges { get; set; }
  }
}
