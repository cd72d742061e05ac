/*
 * Read-only view of a platform user: identifiers, display names and the privilege strings it
 * holds.
 */
using System.Collections.Generic;

namespace Hmi.Web.Authorization
{
    public interface IPlatformUser
    {
        string Id { get; }

        string DisplayName { get; }

        string FullyQualifiedName { get; }

        IReadOnlyCollection<string> Privileges { get; }
    }
}
