using Framework.Dependencies;

namespace Hmi.Web.Configuration.Interfaces
{
    /// <summary>
    /// Interface for wrapping the System.IO.File and System.IO.Directory classes for easier testing (Microsoft provides nothing for mocking the file / directory classes)
    /// </summary>
    [FactoryInterface(AllowMultipleTargets = false)]
    public interface IFileSystemWrapper
    {
        /// <summary>
        /// Reads all text from a file at once and semantically returns it as a string (wrapper for File.ReadAllText)
        /// </summary>
        /// <param name="filePath">Full path to the file to read</param>
        /// <returns>String contents of the file</returns>
        string ReadAllText(string filePath);

        /// <summary>
        /// Writes all text into a file at once (wrapper for the File.WriteAllText)
        /// </summary>
        /// <param name="filePath">Full path to the file that needs to be written to</param>
        /// <param name="contents">The content to write to the file</param>
        void WriteAllText(string filePath, string contents);

        /// <summary>
        /// Determines if a file exists at the specified filepath
        /// </summary>
        /// <param name="name">Full path to the file that needs to be checked for</param>
        /// <returns>true if the file exists, false if it does not</returns>
        bool FileExists(string name);
    }
}
