using System;
using System.Collections.Generic;

namespace Hmi.Web.Authorization.SessionStore
{
    /// <summary>
    /// Persistent store of session items. MaximumAge sets how long items count as current.
    /// </summary>
    public interface ISessionInformationStore
    {
        /// <summary>
        /// Gets or sets the maximum age.
        /// </summary>
        TimeSpan MaximumAge { get; set; }

        /// <summary>
        /// Gets the item count.
        /// </summary>
        /// <returns>Count of items.</returns>
        int GetItemCount();

        /// <summary>
        /// Reads the items since the input date.
        /// </summary>
        /// <param name="lastUpdateUtc">The last update UTC.</param>
        /// <returns>Collection of Session Cache Items.</returns>
        IEnumerable<SessionCacheItem> ReadItems(DateTime lastUpdateUtc);

        /// <summary>
        /// Reads the item from the store by its ID if exists.
        /// </summary>
        /// <param name="id">The unique Id.</param>
        /// <returns>Session cache item, null if not found.</returns>
        SessionCacheItem ReadItem(Guid id);

        /// <summary>
        /// Writes all of the items to the store.
        /// </summary>
        /// <param name="items">The items.</param>
        void WriteItems(IEnumerable<SessionCacheItem> items);

        /// <summary>
        /// Writes the item to the store.
        /// </summary>
        /// <param name="item">The item.</param>
        void WriteItem(SessionCacheItem item);

        /// <summary>
        /// Deletes the item with the ID from the store if it exists.
        /// </summary>
        /// <param name="id">The unique Id.</param>
        void DeleteItem(Guid id);
    }
}
