/*
 * Restricts one identity, by Id, to the listed application Ids; an empty list means it sees none.
 */
using System.Collections.Generic;

namespace Hmi.Web.Applications.Models
{
#pragma warning disable CS1591
    public class ApplicationsForId
    {
        public string Id { get; set; }

        public IEnumerable<string> ApplicationIds { get; set; } = new List<string>();
    }
#pragma warning restore CS1591
}
