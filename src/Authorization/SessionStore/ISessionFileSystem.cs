/*
 * File operations behind an interface for session storage: list files by extension, create
 * references, delete, and read or write text contents.
 */
using System.Collections.Generic;

namespace Hmi.Web.Authorization.SessionStore
{
    public interface ISessionFileSystem
    {
        IEnumerable<ISessionFile> GetSessionFiles(string sessionFileExtension);

        void Delete(ISessionFile file);

        ISessionFile NewFileReference(string name);

        string ReadContents(ISessionFile file);

        void WriteContents(ISessionFile file, string clearText);
    }
}
