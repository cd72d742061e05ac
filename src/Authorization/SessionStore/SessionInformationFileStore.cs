/*
 * Stores each session as one encrypted file named by its Guid plus ".session", reached through an
 * ISessionFileSystem. ReadItems returns items written after a given time and deletes files older
 * than MaximumAge. WriteItems writes a full set and deletes every listed file it did not write.
 * File-level failures are logged and turn into empty lists, nulls or skipped deletions rather than
 * exceptions, except for null arguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Framework.Web.Types.Logging;

namespace Hmi.Web.Authorization.SessionStore
{
  public class SessionInformationFileStore : ISessionInformationStore
  {
    /// <summary>
    /// Used both to filter the folder listing and to build and strip file names, so GetSessionFile
    /// and GetSessionId depend on the same value.
    /// </summary>
    private const string SessionFileExtension = ".session";
    private const string LogCategory = "Session";

    private readonly IWebLogger _webLogger;
    private readonly ISessionFileSystem _fileSystem;

    /// <summary>
    /// Both constructors set it to 24 hours; ReadItems deletes files last written before the
    /// current UTC time minus this span.
    /// </summary>
    public TimeSpan MaximumAge { get; set; }

    public SessionInformationFileStore( string folder, IWebLogger logger )
    {
      if ( string.IsNullOrWhiteSpace( folder ) ) {
        throw new ArgumentNullException( nameof( folder ) );
      }

      _webLogger = logger ?? throw new ArgumentNullException( nameof( logger ) );
      _fileSystem = new SessionFileSystem(folder);
      MaximumAge = TimeSpan.FromHours( 24 );
    }

    public SessionInformationFileStore( ISessionFileSystem fileSystem, IWebLogger logger )
    {
      _webLogger = logger ?? throw new ArgumentNullException( nameof( logger ) );
      _fileSystem = fileSystem ?? throw new ArgumentNullException( nameof( fileSystem ) );
      MaximumAge = TimeSpan.FromHours( 24 );
    }

    public int GetItemCount()
    {
      // Returns 0 when the folder cannot be listed.
      return GetSessionFileList().Count();
    }

    public IEnumerable<SessionCacheItem> ReadItems( DateTime lastUpdateUtc )
    {
      var result = new List<SessionCacheItem>();
      // With the 24-hour default at 12:00 UTC, files last written before 12:00 UTC the previous
      // day are stale.
      var oldestTimestamp = DateTime.UtcNow - MaximumAge;
      var sessionFiles = GetSessionFileList();
      var staleFileNames = new List<string>();

      foreach ( var file in sessionFiles ) {
        // The age check runs before the lastUpdateUtc filter, so stale files are deleted even if
        // the caller has already seen them.
        if ( file.LastUpdateTimeUtc < oldestTimestamp ) {
          staleFileNames.Add( file.Name );
          DeleteCacheItem( file );
          continue;
        }

        // Files written at or before lastUpdateUtc are skipped; passing DateTime.MinValue reads
        // every file that is not stale.
        if ( file.LastUpdateTimeUtc <= lastUpdateUtc ) {
          continue;
        }

        var item = ReadCacheItem( file );

        // An unreadable file yields null and is skipped; it is not deleted.
        if ( item != null ) {
          result.Add( item );
        }
      }

      if ( staleFileNames.Count > 0 ) {
        var staleFileNamesText = string.Join( "|", staleFileNames );

        _webLogger.LogInformation( LogCategory, $"Removed stale session files found during read: {staleFileNamesText}." );
      }

      return result;
    }

    public void WriteItems( IEnumerable<SessionCacheItem> items )
    {
      if ( items == null ) {
        throw new ArgumentNullException( nameof( items ) );
      }

      var sessionFiles = GetSessionFileList();
      // Case-insensitive, so a file named with an uppercase Guid still matches the lowercase name
      // built by GetSessionFile.
      var fileNames = new Dictionary<string, ISessionFile>(StringComparer.InvariantCultureIgnoreCase);

      foreach ( var file in sessionFiles ) {
        fileNames.Add( file.Name, file );
      }

      foreach ( var cacheItem in items ) {
        // A successful write returns the file name, which keeps that file from deletion; a failed
        // write returns null, so an existing file for that id stays in the set and is deleted
        // below.
        var fileName = WriteCacheItem( cacheItem );

        if ( fileName != null ) {
          fileNames.Remove( fileName );
        }
      }

      var fileNameList = string.Join( "|", fileNames.Keys );
      _webLogger.LogInformation( LogCategory, $"Removing session files not included in write: {fileNameList}" );

      // What remains are files with no matching item in this write, so the set written becomes the
      // full stored set.
      foreach ( var keyValuePair in fileNames ) {
        DeleteCacheItem( keyValuePair.Value );
      }
    }

    public void WriteItem( SessionCacheItem item )
    {
      if ( item == null ) {
        throw new ArgumentNullException( nameof( item ) );
      }

      WriteCacheItem( item );
    }

    public void DeleteItem( Guid id )
    {
      // Builds the file reference from the id, so no listing is needed.
      DeleteCacheItem( GetSessionFile( id ) );
    }

    public SessionCacheItem ReadItem( Guid id )
    {
      var file = GetSessionFile( id );

      // Returns null when the file does not exist or cannot be read.
      return ReadCacheItem( file );
    }

    [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
    private IEnumerable<ISessionFile> GetSessionFileList()
    {
      try {
        // On failure the caller gets an empty list, so WriteItems then deletes nothing and
        // ReadItems returns nothing.
        return _fileSystem.GetSessionFiles(SessionFileExtension);
      }
      catch ( Exception ex ) {
        _webLogger.LogInformation( LogCategory, $"Could not read session files: {ex.Message}", ex );
      }

      return new ISessionFile[] { };
    }

    [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
    private void DeleteCacheItem( ISessionFile file )
    {
      // Checked outside the try, so a null file reaches the caller as ArgumentNullException
      // instead of being logged.
      if ( file == null ) {
        throw new ArgumentNullException( nameof( file ) );
      }

      try {
        // Failures are logged at information level and never rethrown; a file that could not be
        // removed is listed again on the next read or write.
        _webLogger.LogDebug( LogCategory, $"Removing session file {file.Name} last updated at {file.LastUpdateTimeUtc:s}" );
        _fileSystem.Delete( file );
      }
      catch ( System.IO.IOException ioException ) {
        _webLogger.LogInformation( LogCategory, $"Could not remove '{file.Name}' because the file is in use.", ioException );
      }
      catch ( UnauthorizedAccessException accessException ) {
        _webLogger.LogInformation( LogCategory, $"Could not remove '{file.Name}' because the current user does not have the required permission.", accessException );
      }
      catch ( Exception ex ) {
        _webLogger.LogInformation( LogCategory, $"Could not remove '{file.Name}': {ex.Message}", ex );
      }
    }

    [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
    private SessionCacheItem ReadCacheItem( ISessionFile file )
    {
      if ( file == null ) {
        throw new ArgumentNullException( nameof( file ) );
      }

      // A missing file returns null before anything is parsed or decrypted.
      if ( !file.Exists ) {
        return null;
      }

      try {
        // The name is parsed before the contents, so a badly named file fails without decryption;
        // any failure is logged and yields null.
        var id = GetSessionId(file);
        var data = _fileSystem.ReadContents(file);

        return new SessionCacheItem( id, data, file.LastUpdateTimeUtc );
      }
      catch ( Exception ex ) {
        _webLogger.LogError( LogCategory, $"Could not read session information from {file.Name}.", ex );
        return null;
      }
    }

    private static Guid GetSessionId( ISessionFile file )
    {
      var fileName = file.Name;
      // For a 36-character Guid plus ".session" (8 characters), the name has 44 characters and
      // suffixPosition is 36, the length of the Guid part.
      var suffixPosition = fileName.Length - SessionFileExtension.Length;

      if ( suffixPosition <= 0 ) {
        throw new FormatException( $"File '{fileName}' does not have the correct format." );
      }

      // Only the length of the suffix is used, not its text; Guid.TryParse decides whether the
      // rest is an id.
      if ( Guid.TryParse( file.Name.Substring( 0, suffixPosition ), out var identifier ) ) {
        return identifier;
      }

      throw new FormatException( $"File '{fileName}' does not have the correct format." );
    }

    [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
    private string WriteCacheItem( SessionCacheItem item )
    {
      var file = GetSessionFile( item.Id );

      try {
        // A write failure is logged and returns null, which WriteItems reads as "not written".
        _fileSystem.WriteContents( file, item.Data );
        return file.Name;
      }
      catch ( Exception ex ) {
        _webLogger.LogError( LogCategory, $"Could not write session information to {file.Name}.", ex );
        return null;
      }
    }

    private ISessionFile GetSessionFile( Guid id )
    {
      // The "D" format gives 32 lowercase hex digits in hyphenated groups, the same form
      // GetSessionId parses back.
      var name = id.ToString( "D" ) + SessionFileExtension;

      return _fileSystem.NewFileReference( name );
    }
  }
}
