using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Web.Hosting;
using Framework.Dependencies;
using Framework.Web.Types.Logging;
using Hmi.Web.Configuration.Interfaces;

namespace Hmi.Web.Configuration
{

    /// <summary>
    /// Resolves data-folder files under App_data of a sibling data-service site and logs any file
    /// errors.
    /// </summary>
    [FactoryProductionTarget(typeof(IFileAccessor))]
    public class FileAccessor : IFileAccessor
    {
        private const string LoggingSource = "FileAccessor";
        private readonly IFileSystemWrapper _fileSystem;
        private readonly IWebLogger _webLogger;

        public FileAccessor() : this(ObjectFactory.Resolve<IFileSystemWrapper>(),
            new Logger(LoggingSource).Instance)
        { }

        public FileAccessor(IFileSystemWrapper fileSystem, IWebLogger webLogger)
        {
            this._fileSystem = fileSystem;
            this._webLogger = webLogger;
        }


        /// <summary>
        /// Retrieves a file
        /// </summary>
        /// <param name="folderName">the name of the folder that contains the file</param>
        /// <param name="fileName">The file name of the resource.</param>
        /// <param name="systemDataServiceAlt">alternative folder path</param>
        /// <returns>
        /// The file contents, or an empty string when the file does not exist
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "This is a quick temporary fix that should be removed soon, default parameter feels least invasive / error prone")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "okay to catch general exception because all exceptions will be file exceptions")]
        public string ReadAllText(string folderName, string fileName, string systemDataServiceAlt = null)
        {
            // Return nothing if service or config file is empty
            if (string.IsNullOrEmpty(folderName) || string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }

            // The relative form is set before the try, so the log message still shows a path if
            // GetFolderPath throws.
            var logPath = $"{folderName}\\{fileName}";
            try
            {
                // A missing file reads as an empty string; a failure to resolve the folder or to
                // read the file is logged and rethrown, so callers can tell it from an empty file.
                logPath = Path.Combine(GetFolderPath(folderName, systemDataServiceAlt), fileName);
                if (this._fileSystem.FileExists(logPath))
                {
                    return this._fileSystem.ReadAllText(logPath);
                }
            }
            catch (Exception ex)
            {
                this._webLogger.LogError(LoggingSource, "There was an issue accessing a file of relative filePath " + logPath, ex);
                throw;
            }

            return string.Empty;
        }


        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "okay to catch general exception because all exceptions will be file exceptions")]
        public void WriteAllText(string folderName, string fileName, string contents)
        {
            // Empty contents are rejected, so this method can never write a zero-length file.
            if (string.IsNullOrEmpty(folderName) || string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(contents))
            {
                throw new ArgumentException("Filepath and/or contents must be supplied");
            }

            var logPath = $"{folderName}\\{fileName}";
            try
            {
                logPath = Path.Combine(GetFolderPath(folderName), fileName);
                this._fileSystem.WriteAllText(logPath, contents);
            }
            catch (Exception ex)
            {
                this._webLogger.LogError(LoggingSource, "There was an issue writing to a file of relative filePath " + logPath, ex);

                // Like read failures, write failures are logged and then rethrown to the caller.
                throw;
            }
        }

        /// <summary>
        /// Checks if the file exists in the specified folder
        /// </summary>
        /// <param name="folderName">the name of the folder that contains the file</param>
        /// <param name="fileName">The file name of the resource.</param>
        /// <returns>
        /// Either a boolean of whether the file exists or an exception
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "catches all file exceptions")]
        public bool FileExists(string folderName, string fileName)
        {
            if (string.IsNullOrEmpty(folderName))
            {
                throw new ArgumentException("Folder name must be supplied.", nameof(folderName));
            }
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("File name must be supplied.", nameof(fileName));
            }

            try
            {
                // Checks File directly rather than through the wrapper, unlike ReadAllText and
                // WriteAllText.
                return File.Exists(Path.Combine(GetFolderPath(folderName), fileName));
            }
            catch (Exception e)
            {
                this._webLogger.LogError(LoggingSource, $"There was an issue detecting whether the file ${fileName} exists in folder ${folderName}.", e);
                throw;
            }
        }

        /// <summary>
        /// Deletes a file
        /// </summary>
        /// <param name="folderName">the name of the folder that contains the file</param>
        /// <param name="fileName">The file name of the resource.</param>
        /// <returns>
        /// True once the file no longer exists
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "catches all file exceptions")]
        public bool DeleteFile(string folderName, string fileName)
        {
            if (string.IsNullOrEmpty(folderName))
            {
                throw new ArgumentException("Folder name must be supplied.", nameof(folderName));
            }
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("File name must be supplied.", nameof(fileName));
            }

            try
            {
                var path = Path.Combine(GetFolderPath(folderName), fileName);
                // Deleting a file that is absent is not an error; the method returns true either
                // way.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                return true;
            }
            catch (Exception ex)
            {
                this._webLogger.LogError(LoggingSource,
                    $"There was an issue deleting the file ${fileName} in folder ${folderName}.", ex);

                throw;
            }
        }

        /// <summary>
        /// Gets the last modified date of a specified item
        /// </summary>
        /// <param name="folderName">the name of the folder that contains the file</param>
        /// <param name="fileName">The file name of the resource.</param>
        /// <returns>
        /// Either the last modified UTC date of the file or now if the file doesnt exist
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "catches all file exceptions")]
        public DateTime GetLastWriteTimeUtc(string folderName, string fileName)
        {
            if (string.IsNullOrEmpty(folderName))
            {
                throw new ArgumentException("Folder name must be supplied.", nameof(folderName));
            }
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("File name must be supplied.", nameof(fileName));
            }

            try
            {
                var path = Path.Combine(GetFolderPath(folderName), fileName);
                // A missing file reports the current time, so callers comparing timestamps see it
                // as just changed.
                return File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                this._webLogger.LogError(LoggingSource,
                    $"There was an issue detecting the last modified date of the file ${fileName} exists in folder ${folderName}.", ex);

                throw;
            }
        }

        /// <summary>
        /// Determines the folder path for the specified folder name
        /// </summary>
        /// <param name="folderName">the name of the folder</param>
        /// <param name="systemDataServiceAlt">alternative folder path</param>
        private static string GetFolderPath(string folderName, string systemDataServiceAlt = null)
        {
            // The site root's parent is the folder holding the sibling data-service sites.
            var hmi = new DirectoryInfo(HostingEnvironment.MapPath("~"));
            if (hmi.Parent == null)
            {
                throw new FileNotFoundException("Could not find the parent to folder " + hmi.FullName + ".");
            }

            // if the system data service folder does not exist then try the data service site folder
            var path = Path.Combine(hmi.Parent.FullName, systemDataServiceAlt ?? "SystemDataService");
            // Falls back to WebHmiDataServiceSite only when it exists. If neither folder exists,
            // the first path is kept and is then created.
            if (!Directory.Exists(path))
            {
                var tempPath = Path.Combine(hmi.Parent.FullName, @"WebHmiDataServiceSite");
                if (Directory.Exists(tempPath))
                {
                    path = tempPath;
                }
            }

            // Folder layout: <parent>\<site>\App_data\<folderName>. It is created on demand, so
            // reading or checking a file can create an empty folder as a side effect.
            path = Path.Combine(path, "App_data", folderName);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
    }
}
