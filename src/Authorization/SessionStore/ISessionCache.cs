/*
 * Guid-keyed, enumerable cache of session items with add, remove, lookup, bulk update and count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Hmi.Web.Authorization.SessionStore
{
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public interface ISessionCache : IEnumerable<SessionCacheItem>
    {
        bool AddItem(SessionCacheItem item);

        /// <summary>
        /// Takes the id together with a factory that produces the SessionCacheItem for that id.
        /// </summary>
        SessionCacheItem SynchronizedAdd(Guid id, Func<Guid, SessionCacheItem> getCacheItem);

        void RemoveItem(Guid id);

        SessionCacheItem GetItem(Guid id);

        bool Update(IEnumerable<SessionCacheItem> items);

        int Count { get; }
    }
}
