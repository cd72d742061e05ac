using System;
using System.IO;
using System.Web.Hosting;

namespace Hmi.Web.Authorization.SessionStore
{
  /// <summary>
  /// Wrapper for SessionFileSystem introducing automatic resolution of
  /// session data storage location.
  /// </summary>
  public class AspNetSessionFileSystem : SessionFileSystem
  {
    private static readonly object SessionDataFolderLock = new object();

    /// <summary>
    /// Once initialized, the session data storage location stays the same.
    /// </summary>
    private static volatile string _sessionDataFolder;

    /// <summary>
    /// Returns the configured storage location for session data files.
    /// If not present, creates the storage location based on the host web application folder hierarchy.
    /// </summary>
    protected override string GetStorageFolderPath()
    {
      // Double-checked locking: the volatile field makes a path written under the lock visible to
      // later unlocked reads. The path is static, so it is resolved once per process and shared by
      // every instance.
      if ( _sessionDataFolder == null ) {
        lock ( SessionDataFolderLock ) {
          if ( _sessionDataFolder == null ) {
            _sessionDataFolder = GetSessionInformationFolderPath();
          }
        }
      }

      return _sessionDataFolder;
    }

    /// <summary>
    /// Locates the session information folder of the data service site.
    /// </summary>
    private static string GetSessionInformationFolderPath()
    {
      // MapPath yields null or empty outside a hosted application, so resolution fails here rather
      // than building a relative path.
      var serverRootPath = HostingEnvironment.MapPath("~");

      if ( string.IsNullOrWhiteSpace( serverRootPath ) ) {
        throw new InvalidOperationException( "Could not load the web server root path." );
      }

      var serverRootDirectory = new DirectoryInfo(serverRootPath);

      if ( serverRootDirectory.Parent == null ) {
        throw new FileNotFoundException( $"Could not find the parent to folder {serverRootDirectory.FullName}." );
      }

      // The data folder is a sibling of the site root, e.g. root C:\sites\Web gives
      // C:\sites\SystemDataService.
      var folderPath = Path.Combine(serverRootDirectory.Parent.FullName, "SystemDataService");

      if ( !Directory.Exists( folderPath ) ) {
        // The alternative sibling is used only when the first is missing and this one exists.
        // Otherwise the first path is kept and created below.
        var devFolder = Path.Combine(serverRootDirectory.Parent.FullName, "WebHmiDataServiceSite");

        if ( Directory.Exists( devFolder ) ) {
          folderPath = devFolder;
        }
      }

      folderPath = Path.Combine(folderPath, "App_data", "SessionInformation");

      // Creates any missing parent folders too.
      if ( !Directory.Exists( folderPath ) ) {
        Directory.CreateDirectory( folderPath );
      }

      return folderPath;
    }
  }
}
