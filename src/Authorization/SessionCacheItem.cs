using System;

namespace Hmi.Web.Authorization
{
  /// <summary>
  /// Item stored for each Id in the session cache
  /// </summary>
  public class SessionCacheItem
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SessionCacheItem"/> class
    /// </summary>
    /// <param name="id">
    /// The session identifier
    /// </param>
    /// <param name="data">
    /// The session byte array data
    /// </param>
    public SessionCacheItem(Guid id, string data)
    : this(id, data, DateTime.UtcNow)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SessionCacheItem"/> class
    /// </summary>
    /// <param name="id">
    /// The session identifier
    /// </param>
    /// <param name="data">
    /// The session byte array data
    /// </param>
    /// <param name="updateTimeUtc">
    /// The UTC date and time of the last cache item update
    /// </param>
    public SessionCacheItem(Guid id, string data, DateTime updateTimeUtc)
    {
      // Id and data are stored as given; no check for Guid.Empty or null happens here, callers
      // enforce it.
      this.Id = id;
      this.Data = data;

      // UpdateTimeUtc drives expiry: items older than the maximum cache age are skipped on load
      // and removed from the cache.
      this.UpdateTimeUtc = updateTimeUtc;
    }

    /// <summary>
    /// Gets or sets the session identifier
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Gets or sets the session byte array data
    /// </summary>
    public string Data { get; set; }

    /// <summary>
    /// Gets or sets the UTC date and time of the last cache item update
    /// </summary>
    public DateTime UpdateTimeUtc { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="SessionCacheItem"/> class
    /// </summary>
    /// <param name="id">
    /// The session identifier
    /// </param>
    protected SessionCacheItem(Guid id)
      : this(id, string.Empty)
    {
    }
  }
}
