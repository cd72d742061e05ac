/*
 * Holds an authorized user's names, identity and privileges, checks privileges without regard to
 * case, and reports the global team as its only team.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Framework.Web.Types.Authorization;
using Framework.Web.Types.Teams;

namespace Hmi.Web.Authorization
{
  public class WebUser : IWebUser
  {
    public string DisplayName { get; set; }

    public string FullyQualifiedName { get; set; }

    public IIdentity Identity { get; set; }

    public IReadOnlyCollection<string> Privileges { get; set; }

    public bool HasPrivilege( string privilege )
    {
      if ( string.IsNullOrWhiteSpace( privilege ) ) {
        // An empty or whitespace privilege means none is needed, so it is granted.
        return true;
      }

      var privileges = Privileges;

      if ( privileges == null ) {
        return false;
      }

      // Case-insensitive, so "Admin" matches "admin".
      return privileges.Contains( privilege, System.StringComparer.InvariantCultureIgnoreCase );
    }

    public bool IsInRole( string role )
    {
      return true;
    }

    public IReadOnlyCollection<WebTeam> Teams {
      get {
        // Builds a new list from TeamSupport.TeamProvider on each read; nothing is cached.
        var globalWebTeam = new WebTeam( TeamSupport.TeamProvider.GetGlobalTeamId(), TeamSupport.TeamProvider.GetGlobalTeamName() );

        return new List<WebTeam>() { globalWebTeam };
      }
    }

    public WebUser( IEnumerable<string> privileges )
    {
      // Copies the sequence into a new list; a null sequence throws ArgumentNullException.
      Privileges = new List<string>( privileges );
    }
  }
}
