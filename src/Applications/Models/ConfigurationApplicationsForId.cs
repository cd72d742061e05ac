/*
 * Same per-identity restriction as ApplicationsForId, applied to configuration applications; an
 * identity without an entry sees all of them.
 */
using System.Collections.Generic;

namespace Hmi.Web.Applications.Models
{
#pragma warning disable CS1591
    public class ConfigurationApplicationsForId
    {
        public string Id { get; set; }

        public IEnumerable<string> ConfigurationApplicationIds { get; set; } = new List<string>();
    }
#pragma warning restore CS1591
}
