/*
 * Thin pass-through to System.IO.File that reads, writes and checks files by full path, registered
 * as the IFileSystemWrapper production type. It adds no handling, so exceptions from File reach
 * the caller unchanged.
 */
using System.IO;

using Framework.Dependencies;
using Hmi.Web.Configuration.Interfaces;

namespace Hmi.Web.Configuration
{
    [FactoryProductionTarget(typeof(IFileSystemWrapper))]
    public class FileSystemWrapper : IFileSystemWrapper
    {
        public string ReadAllText(string filePath)
        {
            return File.ReadAllText(filePath);
        }

        public void WriteAllText(string filePath, string contents)
        {
            File.WriteAllText(filePath, contents);
        }

        public bool FileExists(string name)
        {
            return File.Exists(name);
        }
    }
}
