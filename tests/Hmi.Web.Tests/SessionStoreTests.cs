/*
 * Tests the session store pieces: the memory cache, the file store over a folder or over a file
 * system wrapper, the session data cipher, and the provider that joins cache and store. Each test
 * gets a fresh temporary folder, which Dispose deletes with its contents. The second class runs a
 * whole site with a busy session management loop and checks that a stored session and the
 * signed-in user survive the loop's passes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Hmi.Web.Authorization;
using Hmi.Web.Authorization.SessionStore;
using Xunit;

namespace Hmi.Web.Tests
{
    public sealed class SessionStoreTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "hmi-sessions-" + Guid.NewGuid().ToString("N"));

        public SessionStoreTests()
        {
            Directory.CreateDirectory(_folder);
            // A static switch that stops the provider's background management task, so none runs
            // during these tests.
            SessionInformationProvider.EnableSessionManagementTask = false;
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void SynchronizedAddReadsAMissingIdOnce_AndRemembersItWasNotFound()
        {
            var cache = new SessionMemoryCache();
            var id = Guid.NewGuid();
            var reads = 0;
            // The reader counts its calls and always returns null, as for an id that is not in
            // storage.
            Func<Guid, SessionCacheItem> read = _ => { reads++; return null; };

            // The second add for the same id does not call the reader again, because the miss is
            // remembered. Nothing is added, so the cache stays empty.
            Assert.Null(cache.SynchronizedAdd(id, read));
            Assert.Null(cache.SynchronizedAdd(id, read));
            Assert.Equal(1, reads);
            Assert.Empty(cache);
        }

        [Fact]
        public void FileStoreReadsBackWhatItWrote_AndRemovesStaleFiles()
        {
            // Files older than MaximumAge count as stale; the stale file's time is set two hours
            // back, beyond the one-hour limit.
            var store = new SessionInformationFileStore(_folder, new FakeLogger()) { MaximumAge = TimeSpan.FromHours(1) };
            var fresh = Guid.NewGuid();
            var stale = Guid.NewGuid();
            store.WriteItem(new SessionCacheItem(fresh, "fresh data"));
            store.WriteItem(new SessionCacheItem(stale, "stale data"));
            File.SetLastWriteTimeUtc(Path.Combine(_folder, stale + ".session"), DateTime.UtcNow.AddHours(-2));

            Assert.Equal("fresh data", store.ReadItem(fresh).Data);
            // Reading all items from DateTime.MinValue returns only the fresh one and deletes the
            // stale file.
            Assert.Equal(new[] { fresh }, store.ReadItems(DateTime.MinValue).Select(i => i.Id));
            Assert.False(File.Exists(Path.Combine(_folder, stale + ".session")));
        }

        [Fact]
        public void FileStoreOnAFileSystemKeepsItsFreshFiles()
        {
            // The same store over a file system wrapper, with its default maximum age; a file just
            // written must be kept and read back.
            var store = new SessionInformationFileStore(new SessionFileSystem(_folder), new FakeLogger());
            var id = Guid.NewGuid();
            store.WriteItem(new SessionCacheItem(id, "fresh data"));

            Assert.Equal(new[] { id }, store.ReadItems(DateTime.MinValue).Select(i => i.Id));
        }

        [Fact]
        public void CacheUpdateReportsOnlyRealChanges()
        {
            var cache = new SessionMemoryCache();
            var a = new SessionCacheItem(Guid.NewGuid(), "a");
            var b = new SessionCacheItem(Guid.NewGuid(), "b");

            // Update returns true only when the set changes. Adding two items is a change, the
            // same two again is not, and dropping b is, which leaves only a.
            Assert.True(cache.Update(new[] { a, b }));
            Assert.False(cache.Update(new[] { a, b }));
            Assert.True(cache.Update(new[] { a }));
            Assert.Equal(new[] { a.Id }, cache.Select(i => i.Id));
        }

        [Fact]
        public void SessionDataRefusesATamperedCipher()
        {
            var cipher = SessionData.Encrypt("secret");
            Assert.True(SessionData.TryDecrypt(cipher, out var clearText));
            Assert.Equal("secret", clearText);

            // The cipher ends in three decimal digits, which the test reads as a number from 0 to
            // 255. Bumping it by one and wrapping (255 becomes 000) changes only that value, and
            // decryption must then fail.
            var last = int.Parse(cipher.Substring(cipher.Length - 3));
            var tampered = cipher.Substring(0, cipher.Length - 3) + ((last + 1) % 256).ToString("D3");
            Assert.False(SessionData.TryDecrypt(tampered, out _));
        }

        [Fact]
        public void DeletedSessionIsGoneFromStorageToo()
        {
            var store = new SessionInformationFileStore(_folder, new FakeLogger());
            var provider = new SessionInformationProvider(new FakeLogger(), null, store);
            var id = Guid.NewGuid();
            var other = Guid.NewGuid();
            provider.SaveSessionInformation(id, "token");
            provider.SaveSessionInformation(other, "other token");
            var otherFile = Path.Combine(_folder, other + ".session");
            var otherTime = DateTime.UtcNow.AddMinutes(-30);
            // The other session's file is aged 30 minutes, so any rewrite of it would show as a
            // changed time.
            File.SetLastWriteTimeUtc(otherFile, otherTime);

            // Deleting one id removes it from both cache and store, while the other file's write
            // time stays as it was set.
            provider.DeleteSessionInformation(id);

            Assert.Null(provider.GetSessionInformation(id));
            Assert.Null(store.ReadItem(id));
            // The other session keeps its age.
            Assert.Equal(otherTime, File.GetLastWriteTimeUtc(otherFile));
        }
    }

    /// <summary>
    /// The site's own session management loop, on its background thread, keeps what was stored.
    /// </summary>
    public class SessionLoopTests : IClassFixture<BusySessionLoopSiteFixture>
    {
        private readonly SiteFixture _site;

        /// <summary>
        /// The fixture here is per class, not the shared "Site" collection, so this site and its
        /// busy loop serve only this test.
        /// </summary>
        public SessionLoopTests(BusySessionLoopSiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void SavedSessionsAndTheSignedInUserOutlastTheLoopsPasses()
        {
            _site.SignIn("admin");
            var id = Guid.NewGuid();
            Assert.Equal("done", _site.Host.Run($"ISessionInformationProvider.SaveSessionInformation [\"{id}\",\"hello\"]"));
            // The pause lets the background loop run before the values are read back.
            Thread.Sleep(2000);

            Assert.Equal("hello", (string)_site.Json($"ISessionInformationProvider.GetSessionInformation [\"{id}\"]"));
            // After those passes, the signed-in user is still found by identity and its password
            // is still returned.
            Assert.Equal("admin", (string)_site.Json("IWebAuthorizationProvider.GetWebUser [\"admin\"]")["AuthorizedUser"]["Identity"]["Name"]);
            Assert.Equal("admin-pass", _site.Host.Run("WebAuthorizationProvider.GetCredentials [\"admin\"]"));
        }
    }
}
