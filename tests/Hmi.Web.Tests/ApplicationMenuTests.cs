/*
 * Tests how WebApplicationProvider chooses the applications offered to an identity. Provider
 * builds fresh fakes for each test: application settings, users with privileges, and licence
 * features. The assertions cover filtering by required privilege and by licence feature,
 * per-identity application lists, and the refusal of an empty or null identity.
 */
using System;
using System.Linq;
using Hmi.Web.Applications;
using Hmi.Web.Applications.Models;
using Xunit;

namespace Hmi.Web.Tests
{
    public class ApplicationMenuTests
    {
        /// <summary>
        /// There are four applications. Open needs nothing, Privileged needs privilege P,
        /// Unlicensed needs feature Off, which the licence fake reports inactive, and Licensed
        /// needs feature On, which counts as active because only Off is in Inactive. User "user"
        /// holds X only and has no per-identity list, while "limited" and "nothing" both hold P and
        /// each has a list.
        /// </summary>
        private static WebApplicationProvider Provider()
        {
            var settings = new FakeApplicationSettingsService();
            settings.Bundle.ApplicationsSettings = new[]
            {
                new ApplicationSettings { Id = "Open" },
                new ApplicationSettings { Id = "Privileged", RequiredPrivilege = "P" },
                new ApplicationSettings { Id = "Unlicensed", LicenseFeature = "Off" },
                new ApplicationSettings { Id = "Licensed", LicenseFeature = "On" }
            };
            settings.Bundle.ApplicationsForId = new[]
            {
                new ApplicationsForId { Id = "limited", ApplicationIds = new[] { "Open", "Privileged" } },
                new ApplicationsForId { Id = "nothing", ApplicationIds = new string[0] }
            };
            var users = new FakeAuthorizationProvider();
            users.Users["user"] = new[] { "X" };
            users.Users["limited"] = new[] { "P" };
            users.Users["nothing"] = new[] { "P" };
            var licenses = new FakeLicenseProvider();
            licenses.Inactive.Add("Off");
            return new WebApplicationProvider(new FakeLogger(), settings, users, licenses);
        }

        [Fact]
        public void PrivilegeAndLicenceFilters()
        {
            // Privileged drops out because "user" lacks P, and Unlicensed drops out because its
            // feature is inactive; the remaining two are expected in settings order.
            Assert.Equal(new[] { "Open", "Licensed" }, Provider().GetApplications("user").Select(a => a.Id));
        }

        [Fact]
        public void MissingPerIdentityListGivesAll_EmptyListGivesNone()
        {
            var provider = Provider();
            // "limited" holds P and its list names Open and Privileged, so Licensed is expected to
            // be left out even though its feature is active.
            Assert.Equal(new[] { "Open", "Privileged" }, provider.GetApplications("limited").Select(a => a.Id));
            // "nothing" holds P, but its list is empty, so it is expected to get no application at
            // all.
            Assert.Empty(provider.GetApplications("nothing"));
        }

        [Fact]
        public void EmptyIdentityIsRefused()
        {
            var provider = Provider();
            // Both an empty string and null are expected to throw ArgumentException exactly, and
            // both menu methods are checked.
            Assert.Throws<ArgumentException>(() => provider.GetApplications(""));
            Assert.Throws<ArgumentException>(() => provider.GetConfigurationApplications(null));
        }
    }
}
