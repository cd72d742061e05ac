/*
 * Maps session files to one storage folder, encrypting text through SessionData on write and
 * decrypting it on read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Hmi.Web.Authorization.SessionStore
{
  public class SessionFileSystem : ISessionFileSystem
  {
    private readonly string _storageFolderPath;

    /// <summary>
    /// Leaves the path null; a subclass that uses this constructor must override
    /// GetStorageFolderPath.
    /// </summary>
    protected SessionFileSystem()
    {
    }

    public SessionFileSystem(string storageFolderPath)
    {
      if (string.IsNullOrWhiteSpace(storageFolderPath))
      {
        throw new ArgumentNullException("storageFolderPath");
      }

      _storageFolderPath = storageFolderPath;
    }

    protected virtual string GetStorageFolderPath()
    {
      return _storageFolderPath;
    }

    public IEnumerable<ISessionFile> GetSessionFiles(string sessionFileExtension)
    {
      var directory = new DirectoryInfo(GetStorageFolderPath());

      // GetFiles lists only the top folder and throws if the folder is missing; Select creates a
      // new SessionFile each time the result is enumerated.
      return directory.GetFiles( $"*{sessionFileExtension}", SearchOption.TopDirectoryOnly ).Select(fi => new SessionFile(fi));
    }

    public void Delete( ISessionFile file )
    {
      Convert( file ).Delete();
    }

    public ISessionFile NewFileReference(string name)
    {
      // Only builds a reference; the file is not created until WriteContents runs.
      var sessionFileReference = Path.Combine( GetStorageFolderPath(), name );
      var file = new FileInfo(sessionFileReference);

      return new SessionFile(file);
    }

    public string ReadContents( ISessionFile file )
    {
      // A file that cannot be decrypted becomes an InvalidOperationException naming the file.
      if (!SessionData.TryDecrypt(Convert( file ).Read(), out var clearText ))
      {
        throw new InvalidOperationException($"Could not decrypt the session file {file.Name}.");
      }

      return clearText;
    }

    public void WriteContents( ISessionFile file, string clearText )
    {
      Convert( file ).Write( SessionData.Encrypt( clearText ) );
    }

    private static SessionFile Convert(ISessionFile file)
    {
      if (file == null)
      {
        throw new ArgumentNullException("file");
      }

      // Only SessionFile instances are accepted, because reading, writing and deleting live on
      // that class.
      var sessionFile = file as SessionFile;

      if (sessionFile == null)
      {
        throw new ArgumentException("File argument must be of type SessionFile.");
      }

      return sessionFile;
    }
  }
}
