using System;
using Framework.Dependencies;
using Framework.Web.Types.Teams;

namespace Hmi.Web.Teams
{   
    /// <summary>
    /// Represents a web provider that deals with team functionalities in the web.
    /// </summary>
    [FactoryProductionTarget(typeof(IWebTeamProvider))]
    public class WebTeamProvider : IWebTeamProvider
    {
        /// <summary>
        /// Returns the constant global team identifier.
        /// </summary>
        /// <returns>The global team identifier.</returns>
        public Guid GetGlobalTeamId()
        {
            // The same fixed identifier is returned on every call, so callers can compare it with
            // stored team ids; changing it would stop matching ids already saved elsewhere.
            return new Guid("410ba100-fe0a-42dc-920a-db345317bb44");
        }

        /// <summary>
        /// Returns the unassigned team name.
        /// </summary>
        /// <returns>The unassigned team name.</returns>
        public string GetUnassignedTeamName()
        {
            return "Unassigned";
        }

        /// <summary>
        /// Returns the global team name.
        /// </summary>
        /// <returns>The global team name.</returns>
        public string GetGlobalTeamName()
        {
            return "Global";
        }

        /// <summary>
        /// Returns the constant unassigned team identifier.
        /// </summary>
        /// <returns>The unassigned team identifier.</returns>
        public Guid GetUnassignedTeamId()
        {
            // Fixed identifier for the unassigned team; it must stay distinct from the global team
            // identifier so the two teams can be told apart.
            return new Guid("a55162ed-fbda-4737-950c-23d3057a6db3");
        }

        /// <summary>
        /// Provides a way to know if the team mode is enabled.
        /// </summary>
        /// <returns>Returns true if the team mode is enabled.</returns>
        public bool IsTeamModeEnabled()
        {
            // Team mode is not supported in this release
            return false;
        }
    }
}
