using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Web.Hosting;
using Framework.Dependencies;
using Framework.Web.Types.Authorization;
using Framework.Web.Types.Logging;
using Hmi.Web.Authorization.SessionStore;

namespace Hmi.Web.Authorization
{
  /// <summary>
  /// Available for other classes to use when accessing stored session information.
  /// </summary >
  [FactoryProductionTarget(typeof(ISessionInformationProvider), Lifetime = FactoryTargetLifetime.Singleton)]
  public class SessionInformationProvider : DebugTracer, ISessionInformationProvider
  {
    /// <summary>
    /// Log category for session logging.
    /// </summary>
    private const string LogCategory = "Session";

    /// <summary>
    /// For synchronizing data writes.
    /// </summary>
    private static readonly object DataWriteLock = new object();

    /// <summary>
    /// The session information store
    /// </summary>
    private readonly ISessionInformationStore _sessionStore;

    /// <summary>
    /// The session memory cache
    /// </summary>
    private readonly ISessionCache _cache;

    /// <summary>
    /// The web logger
    /// </summary>
    private readonly IWebLogger _webLogger;

    /// <summary>
    /// Gets or sets the maximum age in minutes.
    /// </summary>
    public TimeSpan MaximumCacheAge { get; set; }

    /// <summary>
    /// Gets or sets time to wait before synchronizing session cache with storage.
    /// </summary>
    public TimeSpan SessionManagementInterval { get; set; }

    /// <summary>
    /// A flag to allow disabling session management task during testing.
    /// </summary>
    [SuppressMessage("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible")]
    public static bool EnableSessionManagementTask = true;

    /// <summary>
    /// Default for the maximum cache age in minutes.
    /// </summary>
    private const int DefaultMaximumCacheAgeMinutes = 60;

    /// <summary>
    /// Default for the session management loop interval in minutes.
    /// </summary>
    private const int DefaultSessionManagementIntervalMinutes = 1;

    /// <summary>
    /// App setting key for the session management loop interval.
    /// </summary>
    private const string SessionManagementIntervalMinutesKey = "SessionManagementIntervalMinutes";

    /// <summary>
    /// App setting key for the maximum cache age
    /// </summary>
    private const string MaximumCacheAgeMinutesKey = "MaximumCacheAgeMinutes";

    /// <summary>
    /// Initializes a new instance of the <see cref="SessionInformationProvider"/> class.
    /// </summary>
    public SessionInformationProvider()
    : this(new Logger(nameof(SessionInformationProvider)).Instance, null, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SessionInformationProvider"/> class.
    /// </summary>
    /// <param name="webLogger">
    /// The logger instance
    /// </param>
    /// <param name="sessionCache">
    /// The session cache.
    /// </param>
    /// <param name="sessionStore">
    /// The session store.
    /// </param>
    public SessionInformationProvider(
      IWebLogger webLogger,
      ISessionCache sessionCache,
      ISessionInformationStore sessionStore)
      : base(LogCategory)
    {
      _webLogger = webLogger;
      _sessionStore = sessionStore;

      // Without an injected cache a private in-memory cache is used; a null store means a new file
      // store is built on every access.
      _cache = sessionCache ?? new SessionMemoryCache();

      MaximumCacheAge = GetMaximumCacheAgeSetting();
      SessionManagementInterval = GetSessionManagementIntervalSetting();

      // The cache is filled from storage before the background loop starts, so a restarted process
      // sees recent sessions at once.
      PopulateCacheFromStorage();

      if (EnableSessionManagementTask)
      {
        // Setting EnableSessionManagementTask false before construction keeps tests from starting
        // the periodic loop.
        HostingEnvironment.QueueBackgroundWorkItem(SessionManagementLoop);
      }
    }

    /// <summary>
    /// Gets the session management interval setting from the web application configuration settings
    /// </summary>
    /// <returns>
    /// The session management interval.
    /// </returns>
    private static TimeSpan GetSessionManagementIntervalSetting()
    {
      // A missing or non-numeric setting falls back to one minute; zero or negative values are
      // accepted as they are.
      if (!int.TryParse(
            ConfigurationManager.AppSettings[SessionManagementIntervalMinutesKey],
            out var maximumAge))
      {
        maximumAge = DefaultSessionManagementIntervalMinutes;
      }

      return TimeSpan.FromMinutes(maximumAge);
    }

    /// <summary>
    /// Gets the maximum age setting from the web application configuration settings
    /// </summary>
    /// <returns>
    /// The maximum cache age from configuration.
    /// </returns>
    private static TimeSpan GetMaximumCacheAgeSetting()
    {
      // A missing or non-numeric setting gives 60 minutes; the store receives the same age as its
      // limit.
      if (!int.TryParse(
            ConfigurationManager.AppSettings[MaximumCacheAgeMinutesKey],
            out var maximumAge))
      {
        maximumAge = DefaultMaximumCacheAgeMinutes;
      }

      return TimeSpan.FromMinutes(maximumAge);
    }

    /// <summary>
    /// Save user session information to storage.
    /// </summary>
    /// <param name="id">
    /// The session identifier to save as a file name.
    /// </param>
    /// <param name="sessionInformation">
    /// The session information to be saved.
    /// </param>
    public void SaveSessionInformation(Guid id, string sessionInformation)
    {
      if (Guid.Empty.Equals(id))
      {
        throw new ArgumentOutOfRangeException(nameof(id), "Guid.Empty is not a valid session identifier.");
      }

      if (sessionInformation == null)
      {
        throw new ArgumentNullException(nameof(sessionInformation));
      }

      // Don't update if there is no change
      var existingItem = _cache.GetItem(id);
      // An identical value is neither re-timestamped nor rewritten, so repeated saves do not
      // refresh the session's age.
      if (existingItem?.Data?.Equals(sessionInformation) == true)
      {
        return;
      }

      Debug($"Save session UPDATE for {id}");

      var item = new SessionCacheItem(id, sessionInformation);
      // If the cache refuses the item, storage is left untouched, keeping the two in step.
      if (!this._cache.AddItem(item))
      {
        return;
      }

      WriteUpdatedSessionInformationToStorage(item);
    }

    /// <summary>
    /// Write an updated session cache item to storage.
    /// </summary>
    /// <param name="item">
    /// The item to be written.
    /// </param>
    private void WriteUpdatedSessionInformationToStorage(SessionCacheItem item)
    {
      var store = GetSessionInformationStore();

      // The lock is static, so writes from every instance in the process are serialized against
      // the shared store.
      lock (DataWriteLock)
      {
        Debug($"Write session to storage {item.Id}");
        store.WriteItem(item);
      }
    }

    /// <summary>
    /// Get user session information from storage.
    /// </summary>
    /// <param name="id">
    /// The user session information identifier.
    /// </param>
    /// <returns>
    /// The session data as a string if found; otherwise null.
    /// </returns>
    public string GetSessionInformation(Guid id)
    {
      if (Guid.Empty.Equals(id))
      {
        throw new ArgumentOutOfRangeException(nameof(id), "Guid.Empty is not a valid session identifier.");
      }

      var item = _cache.GetItem(id);

      if (item == null)
      {
        Debug($"Get session cache miss: {id}");
        // SynchronizedAdd lets only one caller read a missing id from storage; a null result means
        // the session is unknown.
        item = _cache.SynchronizedAdd(
          id,
          id2 =>
            {
              var sessionCacheItem = GetSessionInformationStore().ReadItem(id);

              var message = sessionCacheItem == null ? $"Get session not found in storage: {id}" : $"Get session found in storage: {id}";
              Debug(message);
              return sessionCacheItem;
            });
      }

      return item?.Data;
    }

    /// <summary>
    /// Delete a user session file.
    /// </summary>
    /// <param name="id">
    /// The user session information identifier.
    /// </param>
    public void DeleteSessionInformation(Guid id)
    {
      if (Guid.Empty.Equals(id))
      {
        throw new ArgumentOutOfRangeException(nameof(id), "Guid.Empty is not a valid session identifier.");
      }

      Debug($"Delete session: {id}");

      // The cached and the stored item go together under the lock that the populate pass takes,
      // so a pass cannot put the deleted session back; the other sessions' files are left as
      // they are, so their ages are kept.
      lock (DataWriteLock)
      {
        _cache.RemoveItem(id);
        GetSessionInformationStore().DeleteItem(id);
      }
    }

    /// <summary>
    /// Get the current session information store
    /// </summary>
    /// <returns>
    /// The session information store supplied in the constructor if there is one; otherwise the file system store
    /// </returns>
    private ISessionInformationStore GetSessionInformationStore()
    {
      return _sessionStore ?? new SessionInformationFileStore(new AspNetSessionFileSystem(), _webLogger)
      {
        MaximumAge = MaximumCacheAge
      };
    }

    /// <summary>
    /// Task to periodically manage the session store cache and storage.
    /// </summary>
    /// <param name="cancellationToken">
    /// The cancellation token provided when the task is started with <see cref="HostingEnvironment.QueueBackgroundWorkItem(Action{CancellationToken})"/>
    /// </param>
    private void SessionManagementLoop(CancellationToken cancellationToken)
    {
      _webLogger.LogDebug(LogCategory, "Starting session management task.");
      Debug("Starting session management task.");

      while (!cancellationToken.IsCancellationRequested)
      {
        // WaitOne returns true on cancellation, and the loop condition then ends the loop without
        // a final pass.
        var cancelled = cancellationToken.WaitHandle.WaitOne(SessionManagementInterval);
        if (cancelled)
        {
          // Host has requested cancellation
          continue;
        }

        ManageSessionStorage();
      }

      _webLogger.LogDebug(LogCategory, "Session management task completed.");
      Debug("Session management task exiting.");
    }

    /// <summary>
    /// Task to periodically manage the session store cache and storage.
    /// </summary>
    private void SessionManagementLoop()
    {
      _webLogger.LogDebug(LogCategory, "Starting session management thread.");
      Debug("Starting session management thread.");

      while (true)
      {
        System.Threading.Thread.Sleep(SessionManagementInterval);

        ManageSessionStorage();
      }
    }

    /// <summary>
    /// Performs session management tasks including populating the
    /// session cache from storage and removing stale sessions.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void ManageSessionStorage()
    {
      // Errors are logged and not rethrown, so one failed pass does not stop the background loop.
      try
      {
        PopulateCacheFromStorage();

        // Check the last activity of each session and remove if stale.
        Debug("Checking for stale  sessions");
        _webLogger.LogDebug(LogCategory, "Start sessions check.");
        RemoveStaleSessions();

        Debug($"Session cache count: {_cache.Count}");
      }
      catch (Exception ex)
      {
        _webLogger.LogError(LogCategory, "The session management pass failed.", ex);
      }
    }

    /// <summary>
    /// Read session information that is newer than the max item age from storage into the session cache
    /// </summary>
    private void PopulateCacheFromStorage()
    {
      // With the 60 minute default at 12:00 UTC, only items updated since 11:00 are loaded.
      var timestamp = DateTime.UtcNow - MaximumCacheAge;

      lock (DataWriteLock)
      {
        var items = GetSessionInformationStore().ReadItems(timestamp);

        _cache.Update(items);
      }

      Debug($"After populate sessions from storage: {_cache.Count} items newer than {timestamp:s}");
    }

    /// <summary>
    /// Remove session information that has not been updated within the maximum cached session age.
    /// </summary>
    private void RemoveStaleSessions()
    {
      var timestamp = DateTime.UtcNow - MaximumCacheAge;

      // The cache is copied first so items can be removed while iterating.
      foreach (var item in new List<SessionCacheItem>(_cache))
      {
        // An item exactly at the cutoff is kept; only strictly older items expire.
        if (item.UpdateTimeUtc >= timestamp)
        {
          continue;
        }

        _webLogger.LogDebug(LogCategory, $"Expiring cached session {item.Id} last updated at {item.UpdateTimeUtc:s}");
        _cache.RemoveItem(item.Id);
      }
    }
  }
}
