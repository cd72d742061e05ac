using System;
using System.Diagnostics.CodeAnalysis;
using Framework.Dependencies;
using Hmi.Web.Configuration;

namespace Hmi.Web.Configuration.Interfaces
{
    /// <summary>
    /// Interface that is used for easier wrapping / testing of reading and writing configuration items
    /// AFTER the migration has occurred
    /// </summary>
    [FactoryInterface(AllowMultipleTargets = false)]
    public interface IFileAccessor
    {
        /// <summary>
        /// Reads all text from a configuration file 
        /// </summary>
        /// <param name="folderName">Name of the folder in the "Files" directory (No paths, just folder name. Ex: "Configuration")</param>
        /// <param name="fileName">Name of the file to read from</param>
        /// <param name="systemDataServiceAlt">Alt is the type of information that this configuration file pretains to. This is useful if the file is missing - the file can be provided from the DMS instead of the IDE with that information</param>
        /// <returns>The contents of the file as a string</returns>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "This is a quick temporary fix that should be removed soon, default parameter feels least invasive / error prone")]
        string ReadAllText(string folderName, string fileName, string systemDataServiceAlt = null);

        /// <summary>
        /// Writes all text from a configuration file 
        /// </summary>
        /// <param name="folderName">Name of the folder in the "Files" directory (No paths, just folder name. Ex: "Configuration")</param>
        /// <param name="fileName">Name of the file to write to</param>
        /// <param name="contents">The contents to write to the file</param>
        void WriteAllText(string folderName, string fileName, string contents);

        /// <summary>
        /// Determines if a file exists or not
        /// </summary>
        /// <param name="folderName">Name of the folder in the "Files" directory (No paths, just folder name. Ex: "Configuration")</param>
        /// <param name="fileName">Name of the file to check</param>
        /// <returns>True if the file exists, false if not</returns>
        bool FileExists(string folderName, string fileName);

        /// <summary>
        /// Deletes a file from the file system (for the web application)
        /// </summary>
        /// <param name="folderName">Name of the folder in the "Files" directory (No paths, just folder name. Ex: "Configuration")</param>
        /// <param name="fileName">Name of the file to check</param>
        /// <returns>True if the file was deleted, false if not</returns>
        bool DeleteFile(string folderName, string fileName);

        /// <summary>
        /// Get last write time from a file in UTC
        /// </summary>
        /// <param name="folderName">Name of the folder in the "Files" directory (No paths, just folder name. Ex: "Configuration")</param>
        /// <param name="fileName">Name of the file to read from</param>
        DateTime GetLastWriteTimeUtc(string folderName, string fileName);
    }
}
