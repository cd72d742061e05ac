/*
 * Tests two things: the failure message WebAuthorizationProvider gives for each platform response
 * code, including a blank identity, and when WebAuthorizationUserCache hands back a cached user
 * for a session token. Token makes JWTs carrying a GarnovexUserId claim and a chosen validity
 * window. Response wraps a token into a platform reply for a user holding privilege P, ready to
 * add to the cache.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using Hmi.Web.Authorization;
using Xunit;

namespace Hmi.Web.Tests
{
    public class AuthorizationTests
    {
        /// <summary>
        /// ValidUser and MfaRequired are expected to give no message, and the value 99, outside the
        /// named codes, is expected to give UNKNOWN_RESPONSE.
        /// </summary>
        [Theory]
        [InlineData(PlatformResponseCode.ValidUser, null)]
        [InlineData(PlatformResponseCode.MfaRequired, null)]
        [InlineData(PlatformResponseCode.InvalidCredentials, "INVALID_CREDENTIALS")]
        [InlineData(PlatformResponseCode.SystemUnavailable, "SYSTEM_UNAVAILABLE")]
        [InlineData(PlatformResponseCode.NoSuchUser, "NO_SUCH_USER")]
        [InlineData(PlatformResponseCode.InvalidMfaCredentials, "INVALID_MFA_CREDENTIALS")]
        [InlineData(PlatformResponseCode.NotImplemented, "NOT_IMPLEMENTED")]
        [InlineData(PlatformResponseCode.WindowsUserProhibited, "AD_NOT_PERMITTED")]
        [InlineData(PlatformResponseCode.UnknownFailure, "UNKNOWN_FAILURE")]
        [InlineData((PlatformResponseCode)99, "UNKNOWN_RESPONSE")]
        public void EachResponseCodeHasItsFailureMessage(PlatformResponseCode code, string message)
        {
            // The method is private and static and is reached by reflection, so renaming it or
            // changing its parameters makes method null and the test fails with
            // NullReferenceException.
            var method = typeof(WebAuthorizationProvider).GetMethod("GetResponseCodeFailureMessage", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(message, method.Invoke(null, new object[] { code }));
        }

        [Fact]
        public void BlankIdentityIsNoSuchUser()
        {
            // A single space is expected to be reported as NO_SUCH_USER rather than to throw.
            var result = new WebAuthorizationProvider().GetWebUser(" ");
            Assert.False(result.IsValidUser);
            Assert.Equal("NO_SUCH_USER", result.FailureMessage);
        }

        private static string Token(string userId, DateTime validFrom, DateTime validTo)
        {
            // No signing credentials are given, so WriteToken produces an unsigned token with
            // algorithm "none"; the first cache test expects the cache to accept such tokens.
            var token = new JwtSecurityToken(claims: new[] { new Claim("GarnovexUserId", userId) }, notBefore: validFrom, expires: validTo);
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        private static GrpcPlatformAuthResponse Response(string userId, string token)
        {
            return new GrpcPlatformAuthResponse { PlatformUser = new GrpcPlatformUser { Id = userId, Privileges = new[] { "P" } }, SessionInformation = token };
        }

        [Fact]
        public void CacheKeepsAUserForAQuarterOfTheTokensRemainingLife()
        {
            var cache = new WebAuthorizationUserCache();
            // The token is valid from a day ago until 5 s from now. JWT times are whole seconds,
            // so its remaining life is about 4 to 5 s, and a quarter of that is about 1 to 1.25 s.
            var token = Token("u1", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddSeconds(5));
            cache.Add(Response("u1", token));

            Assert.True(cache.TryGetDeferredUser(token, out var user));
            Assert.Equal("u1", user.Id);
            // After 1.6 s the token itself still has about 3 s left, so the expected miss must
            // come from the cache's own shorter lifetime, which is past the quarter.
            Thread.Sleep(1600);
            Assert.False(cache.TryGetDeferredUser(token, out _));
        }

        [Fact]
        public void CacheRefusesAnotherUsersTokenAnUnreadableOneAndAnExpiredOne()
        {
            var cache = new WebAuthorizationUserCache();
            // Three replies for u1 that the cache is expected to refuse: a token whose claim names
            // u2, a string that is no JWT, and a token that expired an hour ago. Add itself is
            // expected not to throw on any of them.
            var otherUsers = Token("u2", DateTime.UtcNow, DateTime.UtcNow.AddHours(1));
            var expired = Token("u1", DateTime.UtcNow.AddHours(-2), DateTime.UtcNow.AddHours(-1));
            cache.Add(Response("u1", otherUsers));
            cache.Add(Response("u1", "not a token"));
            cache.Add(Response("u1", expired));

            // This token is unexpired and readable, so its refusal can only come from its user,
            // u2, not matching the reply's user, u1.
            Assert.False(cache.TryGetDeferredUser(otherUsers, out _));
            Assert.False(cache.TryGetDeferredUser("not a token", out _));
            Assert.False(cache.TryGetDeferredUser(expired, out _));
        }
    }
}
