/*
 * Test doubles for the interfaces the web providers depend on: logging, file access, the generic
 * gRPC client, the event log, the gRPC logging service, application settings, licensing and
 * authorization. Each keeps its state in a public collection or property that tests fill before a
 * call or inspect after it. Authorization members the tests here don't reach throw
 * NotImplementedException. None of the doubles takes a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Principal;
using Framework.Web.Types.Authorization;
using Framework.Web.Types.Licensing;
using Framework.Web.Types.Logging;
using GenericGrpcStandard.Interfaces;
using Grpc.Core;
using Hmi.Web.Applications.Interfaces;
using Hmi.Web.Applications.Models;
using Hmi.Web.Authorization;
using Hmi.Web.Configuration.Interfaces;
using Hmi.Web.Logging;
using Protobuf.Common;
using Protobuf.Logging;

namespace Hmi.Web.Tests
{
    public class FakeLogger : IWebLogger
    {
        /// <summary>
        /// Every level and overload records only details, dropping category, extended information
        /// and exception, so tests can check messages but not levels.
        /// </summary>
        public List<string> Entries { get; } = new List<string>();

        /// <summary>
        /// Ignored: the location is neither stored nor added to entries.
        /// </summary>
        public void SetLocation(string location) { }
        public void LogAudit(string category, string details) => Entries.Add(details);
        public void LogAudit(string category, string details, string extendedInformation) => Entries.Add(details);
        public void LogDebug(string category, string details) => Entries.Add(details);
        public void LogDebug(string category, string details, string extendedInformation) => Entries.Add(details);
        public void LogDebug(string category, string details, Exception exception) => Entries.Add(details);
        public void LogInformation(string category, string details) => Entries.Add(details);
        public void LogInformation(string category, string details, string extendedInformation) => Entries.Add(details);
        public void LogInformation(string category, string details, Exception exception) => Entries.Add(details);
        public void LogWarning(string category, string details) => Entries.Add(details);
        public void LogWarning(string category, string details, string extendedInformation) => Entries.Add(details);
        public void LogWarning(string category, string details, Exception exception) => Entries.Add(details);
        public void LogError(string category, string details) => Entries.Add(details);
        public void LogError(string category, string details, string extendedInformation) => Entries.Add(details);
        public void LogError(string category, string details, Exception exception) => Entries.Add(details);
    }

    /// <summary>
    /// Data files in memory; a missing file reads as an empty string, as FileAccessor gives it.
    /// </summary>
    public class MemoryFileAccessor : IFileAccessor
    {
        /// <summary>
        /// The key is the folder and file name joined by "/", and the value is the contents with
        /// their write time.
        /// </summary>
        private readonly Dictionary<string, Tuple<string, DateTime>> _files = new Dictionary<string, Tuple<string, DateTime>>();

        /// <summary>
        /// Added to the time of each write; less than zero, a write seems no later than the read before it.
        /// </summary>
        public TimeSpan WriteTimeOffset { get; set; }

        public string ReadAllText(string folderName, string fileName, string systemDataServiceAlt = null)
        {
            // For example, ReadAllText("Configuration", "HmiConfiguration.json") before any write
            // gives "". The systemDataServiceAlt argument is ignored.
            return _files.TryGetValue(folderName + "/" + fileName, out var file) ? file.Item1 : string.Empty;
        }

        public void WriteAllText(string folderName, string fileName, string contents)
        {
            // Writing the same file again replaces both its contents and its time.
            _files[folderName + "/" + fileName] = Tuple.Create(contents, DateTime.UtcNow + WriteTimeOffset);
        }

        public bool FileExists(string folderName, string fileName) => _files.ContainsKey(folderName + "/" + fileName);

        /// <summary>
        /// Returns true whether or not the file existed.
        /// </summary>
        public bool DeleteFile(string folderName, string fileName) => _files.Remove(folderName + "/" + fileName) || true;

        public DateTime GetLastWriteTimeUtc(string folderName, string fileName)
        {
            // A missing file reports the current time, so on each call it looks just written.
            return _files.TryGetValue(folderName + "/" + fileName, out var file) ? file.Item2 : DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Answers each gRPC method with the reply given for its name.
    /// </summary>
    public class FakeGenericClient : IGenericClient
    {
        /// <summary>
        /// Replies are keyed by method name alone, because Invoke ignores the service name, the
        /// channel and the request.
        /// </summary>
        public Dictionary<string, object> Replies { get; } = new Dictionary<string, object>();

        public TResponse Invoke<TRequest, TResponse>(Channel channel, string serviceName, string methodName, TRequest request)
            where TRequest : class, Google.Protobuf.IMessage<TRequest>, new()
            where TResponse : class, Google.Protobuf.IMessage<TResponse>, new()
        {
            // A method with no reply throws KeyNotFoundException, and a reply of the wrong type
            // throws InvalidCastException.
            return (TResponse)Replies[methodName];
        }
    }

    public class FakeEventViewerLogger : IEventViewerLogger
    {
        public List<string> Messages { get; } = new List<string>();

        public void Log(string message) => Messages.Add(message);
    }

    public class FakeLoggingService : ILoggingServiceGrpcWrapper
    {
        /// <summary>
        /// While Down is true, Log throws RpcException with status Unavailable and records nothing.
        /// </summary>
        public bool Down { get; set; }

        public List<LogEntry> Entries { get; } = new List<LogEntry>();

        public EmptyMessage Log(LogEntry request)
        {
            if (Down)
            {
                throw new RpcException(new Status(StatusCode.Unavailable, "down"));
            }

            Entries.Add(request);
            return new EmptyMessage();
        }
    }

    public class FakeApplicationSettingsService : IApplicationSettingsService
    {
        /// <summary>
        /// The same instance is returned on every call, so changes a test makes after building the
        /// provider are still seen.
        /// </summary>
        public ApplicationSettingsBundle Bundle { get; set; } = new ApplicationSettingsBundle();

        public ApplicationSettingsBundle GetApplicationSettingsBundle() => Bundle;
    }

    public class FakeLicenseProvider : IWebLicenseProvider
    {
        public HashSet<string> Inactive { get; } = new HashSet<string>();

        /// <summary>
        /// A feature is active unless its key is in Inactive, so keys never mentioned count as
        /// active, and useCache is ignored.
        /// </summary>
        public IList<bool> AreFeaturesActive(IList<string> featureKeys) => featureKeys.Select(IsFeatureActive).ToList();
        public IList<bool> AreFeaturesActive(IList<string> featureKeys, bool useCache) => AreFeaturesActive(featureKeys);
        public bool IsFeatureActive(string featureKey) => !Inactive.Contains(featureKey);
        public bool IsFeatureActive(string featureKey, bool useCache) => IsFeatureActive(featureKey);
    }

    /// <summary>
    /// Knows the users it is given, each a valid user with its privileges.
    /// </summary>
    public class FakeAuthorizationProvider : IWebAuthorizationProvider
    {
        /// <summary>
        /// Maps an identity id to its privileges. The dictionary's default comparer is ordinal, so
        /// lookups are case-sensitive.
        /// </summary>
        public Dictionary<string, string[]> Users { get; } = new Dictionary<string, string[]>();

        public static WebUser User(string id, params string[] privileges)
        {
            // The id becomes the identity's Name, and the identity is marked authenticated.
            return new WebUser(privileges) { Identity = new WebIdentity { Name = id, IsAuthenticated = true } };
        }

        public AuthorizationResult GetWebUser(string identityId)
        {
            // An unknown identity gives IsValidUser false with no AuthorizedUser and no
            // FailureMessage. A null identityId makes TryGetValue throw ArgumentNullException.
            return Users.TryGetValue(identityId, out var privileges)
                ? new AuthorizationResult { IsValidUser = true, AuthorizedUser = User(identityId, privileges) }
                : new AuthorizationResult { IsValidUser = false };
        }

        public AuthorizationResult GetWebUser(string identityId, bool allowCache) => GetWebUser(identityId);
        /// <summary>
        /// Plain == comparison, so "u1" and "U1" are different here.
        /// </summary>
        public bool AreEqual(string identityIdA, string identityIdB) => identityIdA == identityIdB;
        /// <summary>
        /// Reaching any of these members throws NotImplementedException and fails the test.
        /// </summary>
        public bool AreEqual(IWebUser webUserA, IWebUser webUserB) => throw new NotImplementedException();
        public AuthorizationResult GetWebUser(string userName, SecureString password) => throw new NotImplementedException();
        public AuthorizationResult GetWebUserByValidationCode(string identityId, string validationCode) => throw new NotImplementedException();
        public bool IsValidIdentityId(string identityId) => throw new NotImplementedException();
        public AuthorizationResult GetWebUser(WindowsIdentity windowsIdentity) => throw new NotImplementedException();
        public AuthorizationResult GetWebUser(WindowsIdentity windowsIdentity, bool allowCache) => throw new NotImplementedException();
    }
}
