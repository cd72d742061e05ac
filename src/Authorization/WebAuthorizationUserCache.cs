using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using Framework.Web.Types.Authorization;

namespace Hmi.Web.Authorization
{
  /// <summary>
  /// A process level cache to hold deferred user information cache.
  /// </summary>
  public class WebAuthorizationUserCache : DebugTracer
  {
    /// <summary>
    /// The token id claim.
    /// </summary>
    private const string TOKEN_ID_CLAIM = "GarnovexUserId";

    /// <summary>
    /// The duration divisor used to calculate the token duration buffer.
    /// </summary>
    private const int TOKEN_DURATION_DIVISOR = 4;

    /// <summary>
    /// The _user authorization cache. This stores the cached user for each token
    /// </summary>
    private readonly ConcurrentDictionary<string, PlatformUserCacheItem> _userCache =
      new ConcurrentDictionary<string, PlatformUserCacheItem>();

    /// <summary>
    /// Initializes a new instance of the <see cref="WebAuthorizationUserCache"/> class.
    /// </summary>
    public WebAuthorizationUserCache()
      : base("Session")
    {
    }

    /// <summary>
    /// Add an item to the cache.
    /// </summary>
    /// <param name="response">
    /// The authentication response to deconstruct and add to the cache.
    /// </param>
    public void Add(IPlatformAuthResponse response)
    {
      if (response == null)
      {
        return;
      }

      // Responses without a user or token are failed sign-ins and are never cached.
      if (response.PlatformUser == null || string.IsNullOrWhiteSpace(response.SessionInformation))
      {
        return;
      }

      this.Add(response.PlatformUser, response.SessionInformation);
    }

    /// <summary>
    /// Add an item to the cache.
    /// </summary>
    /// <param name="user">
    /// The user associated with the token.
    /// </param>
    /// <param name="jwtToken">
    /// The user's session token.
    /// </param>
    private void Add(IPlatformUser user, string jwtToken)
    {
      if (user == null)
      {
        throw new ArgumentNullException(nameof(user));
      }

      if (string.IsNullOrWhiteSpace(jwtToken))
      {
        throw new ArgumentNullException(nameof(jwtToken));
      }

      // Get the expiry date of the token to prevent stale cached users lingering in the web cache
      var validTo = GetExpiryTime(user.Id, jwtToken);
      // MinValue signals an unreadable token, a wrong user, or a non-positive lifetime; such
      // tokens are not cached.
      if (validTo == DateTime.MinValue)
      {
        return;
      }

      var item = new PlatformUserCacheItem(user, validTo);

      // The token string is the key, so signing in again with the same token replaces the earlier
      // entry.
      this._userCache.AddOrUpdate(jwtToken, jwt => item, (jwt, previous) => item);

      // Expired entries are swept on each add and expire, so the cache does not grow without
      // bound.
      var expiredCount = this.RemoveExpiredCacheEntries();

      Debug($"WebUserCache added '{user.Id}' cache contains {_userCache.Count} after expiring {expiredCount}");
    }

    /// <summary>
    /// Attempt to get an item from the cache.
    /// </summary>
    /// <param name="jwtToken">
    /// The user's session token.
    /// </param>
    /// <param name="user">
    /// Any non-expired user in the cache.
    /// </param>
    /// <returns>
    /// True if a non-expired item exists in the cache; otherwise false.
    /// </returns>
    public bool TryGetDeferredUser(string jwtToken, out IPlatformUser user)
    {
      user = null;

      if (string.IsNullOrWhiteSpace(jwtToken))
      {
        return false;
      }

      // Notice: In the event that the retrieved item is expired we remove it to cleanup the cache.
      if (this._userCache.TryGetValue(jwtToken, out var item))
      {
        var isValid = !item.IsExpired;
        if (isValid)
        {
          user = item.User;
          return isValid;
        }

        // An expired entry found on lookup is removed at once and reported as a miss.
        this._userCache.TryRemove(jwtToken, out _);
        return isValid;
      }

      return false;
    }

    /// <summary>
    /// Expires the cached authorization for the item with the specified key.
    /// </summary>
    /// <param name="response">
    /// The authorization response.
    /// </param>
    public void Expire(IPlatformAuthResponse response)
    {
      if (response == null)
      {
        return;
      }

      if (response.SessionInformation == null)
      {
        return;
      }

      // The token string is the cache key, so removing by it drops that user's cached entry.
      this._userCache.TryRemove(response.SessionInformation, out _);

      var expiredCount = this.RemoveExpiredCacheEntries();

      Debug($"WebUserCache removed '{response.PlatformUser?.Id}' cache contains {_userCache.Count} after expiring {expiredCount}");
    }

    /// <summary>
    /// Cleans up any cache entries whose token has expired.
    /// </summary>
    /// <returns>
    /// The number of removed items by going through the list of items that all have expired.
    /// </returns>
    private int RemoveExpiredCacheEntries()
    {
      var expiredKeys = new List<string>();

      foreach (var item in this._userCache)
      {
        if (item.Value.IsExpired)
        {
          expiredKeys.Add(item.Key);
        }
      }

      foreach (var key in expiredKeys)
      {
        this._userCache.TryRemove(key, out _);
      }

      return expiredKeys.Count;
    }

    /// <summary>
    /// Gets the expiry time.
    /// </summary>
    /// <param name="userId">
    /// The user identifier.
    /// </param>
    /// <param name="sessionInformation">
    /// The token.
    /// </param>
    /// <returns>
    /// The <see cref="DateTime"/> of token expiry.
    /// </returns>
    private static DateTime GetExpiryTime(string userId, string sessionInformation)
    {
      // Validate the token is still in date and it's for the correct user.
      var tokenParser = new JwtSecurityTokenHandler();
      // Only readability is checked; the signature is not validated here.
      if (!tokenParser.CanReadToken(sessionInformation))
      {
        // Not a valid token. We don't know the expiry time now, but it was in date when validated so it should expire.
        return DateTime.MinValue;
      }

      // Login was successful, check that it is the right Id.
      var token = tokenParser.ReadJwtToken(sessionInformation);

      // The user claim is matched ignoring case against the id the service returned.
      var loginClaim = token.Claims.FirstOrDefault(claim => claim.Type.Equals(TOKEN_ID_CLAIM, StringComparison.InvariantCultureIgnoreCase));

      if (loginClaim?.Value?.Equals(userId, StringComparison.InvariantCultureIgnoreCase) != true)
      {
        // Not the right user. Not one that should be cached.
        return DateTime.MinValue;
      }

      var utcCurrent = DateTime.UtcNow;
      // The cache keeps the user for a quarter of the token's remaining lifetime, counted from now.
      var durationBuffer = (token.ValidTo - utcCurrent).Ticks;
      if (durationBuffer <= 0)
      {
        // Token is already invalid so we are invalid.
        return DateTime.MinValue;
      }

      // Tokens are generally a 24 hour period - in testing a quarter of this lifetime is acceptable
      durationBuffer /= TOKEN_DURATION_DIVISOR;

      return utcCurrent.AddTicks(durationBuffer);
    }

    /// <summary>
    /// A cached user together with its expiry time.
    /// </summary>
    private class PlatformUserCacheItem
    {
      public PlatformUserCacheItem(IPlatformUser user, DateTime validTo)
      {
        // A null user throws here, though Add has already rejected one.
        this.User = user ?? throw new ArgumentNullException(nameof(user));
        this.ValidTo = validTo;
      }

      /// <summary>
      /// Gets the user.
      /// </summary>
      public IPlatformUser User { get; }

      /// <summary>
      /// Gets the ValidTo (expiry date)
      /// </summary>
      public DateTime ValidTo { get; }

      /// <summary>
      /// Gets a value indicating whether this instance is expired.
      /// </summary>
      public bool IsExpired => this.ValidTo <= DateTime.UtcNow;
    }
  }
}
