/*
 * Checks that all six Banner and SystemDataService request hooks of a new WebEnvironment return
 * true.
 */
using System;
using Xunit;

namespace Hmi.Web.Tests
{
    public class WebEnvironmentTests
    {
        [Fact]
        public void EveryRequestHookLetsTheRequestThrough()
        {
            // No site or fixture is needed, because WebEnvironment is built directly.
            var environment = new WebEnvironment();
            Assert.True(environment.Banner_AuthenticateRequest(this, EventArgs.Empty));
            Assert.True(environment.Banner_StartRequest(this, EventArgs.Empty));
            Assert.True(environment.Banner_EndRequest(this, EventArgs.Empty));
            Assert.True(environment.SystemDataService_AuthenticateRequest(this, EventArgs.Empty));
            Assert.True(environment.SystemDataService_StartRequest(this, EventArgs.Empty));
            Assert.True(environment.SystemDataService_EndRequest(this, EventArgs.Empty));
        }
    }
}
