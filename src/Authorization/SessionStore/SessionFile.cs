/*
 * Wraps a FileInfo so that callers see only a session file's name, existence and last write time,
 * while reading, writing and deleting stay internal to this assembly.
 */
using System;
using System.IO;
using System.Text;

namespace Hmi.Web.Authorization.SessionStore
{
  public class SessionFile : ISessionFile
  {
    private readonly FileInfo _fileInfo;

    public SessionFile( FileInfo fileInfo )
    {
      _fileInfo = fileInfo ?? throw new ArgumentNullException( nameof(fileInfo) );
    }


    public string Name => _fileInfo.Name;

    public string FullName => _fileInfo.FullName;

    public bool Exists => _fileInfo.Exists;

    public DateTime LastUpdateTimeUtc => _fileInfo.LastWriteTimeUtc;

    internal void Delete()
    {
      _fileInfo.Delete();
    }

    internal string Read()
    {
      // The stored content is the digit string from SessionData.Encrypt, so the encoding choice
      // only affects ASCII characters.
      return File.ReadAllText( _fileInfo.FullName, encoding: Encoding.UTF8 );
    }

    internal void Write( string content )
    {
      File.WriteAllText( _fileInfo.FullName, content );
    }
  }
}
