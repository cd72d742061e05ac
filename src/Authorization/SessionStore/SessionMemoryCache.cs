using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Hmi.Web.Authorization.SessionStore
{
  /// <summary>
  /// In-memory cache for session information. This cache does NOT validate session information
  /// expiry when adding; that check must be performed prior to adding items to the cache.
  /// Items that already exist will be replaced.
  /// </summary>
  [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
  public class SessionMemoryCache : ISessionCache
  {
    /// <summary>
    /// Not readonly, because Update swaps in a whole new dictionary.
    /// </summary>
    private ConcurrentDictionary<Guid, SessionCacheItem> _cache = new ConcurrentDictionary<Guid, SessionCacheItem>();

    public IEnumerator<SessionCacheItem> GetEnumerator()
    {
      // Enumerates a snapshot and hides the placeholder items left by SynchronizedAdd.
      var list = new List<SessionCacheItem>(_cache.Values);
      return list.Where(item => !(item is MissingCacheItem)).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public bool AddItem( SessionCacheItem item )
    {
      if ( item == null ) {
        throw new ArgumentNullException( nameof( item ) );
      }

      var updated = false;

      // ConcurrentDictionary may run these delegates more than once under contention. The result
      // reflects the last run.
      _cache.AddOrUpdate( item.Id, id => {
        updated = true;
        return item;
      }, ( id, previous ) => {
        // Replacing an item with equal Data reports no change, although the new instance is
        // stored.
        updated = !string.Equals( previous.Data, item.Data );
        return item;
      } );

      return updated;
    }

    public bool Update( IEnumerable<SessionCacheItem> items )
    {
      if ( items == null ) {
        throw new ArgumentNullException( nameof( items ) );
      }

      var updated = false;
      var newCache = new ConcurrentDictionary<Guid, SessionCacheItem>();

      foreach (var item in items)
      {
        // Each item is compared with the one the current cache holds for its id.
        newCache.AddOrUpdate( item.Id, id => {
          // For each new id, the item is compared with the one the current cache holds.
          updated |= !_cache.TryGetValue( id, out var current ) || !string.Equals( current.Data, item.Data );
          return item;
        }, ( id, previous ) => {
          // A duplicate id in the input counts as a change if its Data differs, and the last one
          // wins.
          updated |= !string.Equals( previous.Data, item.Data );
          return item;
        } );
      }

      // A real item that the new items leave out is a change too.
      updated |= this.Any( item => !newCache.ContainsKey( item.Id ) );

      // Placeholders from SynchronizedAdd are not carried over. Because the Any check enumerates
      // without placeholders, dropping them alone is not reported as a change.
      _cache = newCache;

      return updated;
    }

    public void RemoveItem(Guid id)
    {
      _cache.TryRemove(id, out var ignored);
    }

    public SessionCacheItem GetItem(Guid id)
    {
      if (!_cache.TryGetValue(id, out var item))
      {
        return null;
      }

      if (item is MissingCacheItem)
      {
        return null;
      }

      return item;
    }

    public int Count
    {
      // Includes placeholder entries, unlike enumeration and GetItem.
      get { return _cache.Count; }
    }

    /// <summary>
    /// Retrieve a cache item. If not present, add it to the cache.
    /// Ensures a given cache item gets fetched only once but allows
    /// reading/writing of completely unrelated cache items in parallel.
    /// </summary>
    /// <param name="id">The item identifier to lookup or add.</param>
    /// <param name="getCacheItem">The function to call if the item is not already present.</param>
    /// <returns>The cached item.</returns>
    public SessionCacheItem SynchronizedAdd(Guid id, Func<Guid, SessionCacheItem> getCacheItem)
    {
      if (getCacheItem == null) {
        throw new ArgumentNullException( nameof( getCacheItem ) );
      }

      // Stores a placeholder if the id is absent, otherwise returns the existing entry unchanged.
      // Concurrent callers for one id get the same placeholder object to lock on.
      var cacheItem = _cache.AddOrUpdate(id, id2 => new MissingCacheItem(id2), (id2, previous) => previous);

      // Only callers for the same id wait here, and the factory runs under this lock.
      lock (cacheItem)
      {
        if (cacheItem is MissingCacheItem)
        {
          // a "real" item may have been added since the initial AddOrUpdate call
          if (_cache.TryGetValue(id, out var realCacheItem))
          {
            if (realCacheItem is MissingCacheItem missingCacheItem)
            {
              // A previous lookup found nothing, so the factory is not called again until
              // RemoveItem or Update clears the placeholder.
              if (missingCacheItem.NotFound)
              {
                return null;
              }

              realCacheItem = getCacheItem(id);

              if (realCacheItem == null || realCacheItem is MissingCacheItem)
              {
                missingCacheItem.NotFound = true;
                return null;
              }

              // Replaces the placeholder so later calls return the real item without calling the
              // factory.
              _cache.AddOrUpdate(id, (id2) => realCacheItem, (id2, previous) => realCacheItem);
              return realCacheItem;
            }

            // the "real" item we just got
            return realCacheItem;
          }

          // this shouldn't happen... we hold a lock on the MissingCacheItem and if it is replaced
          // it should always be with a "real" cache item.
          // but if we can't find it again, return null.
          return null;
        }

        // item is present and real
        return cacheItem;
      }
    }

    /// <summary>
    /// Internal class representing the state where a real item
    /// is not yet present in the cache.
    /// </summary>
    private class MissingCacheItem : SessionCacheItem
    {
      public MissingCacheItem(Guid id) : base(id)
      {
      }

      /// <summary>
      /// Set once the factory has returned nothing for this id.
      /// </summary>
      public bool NotFound { get; set; }
    }
  }
}
