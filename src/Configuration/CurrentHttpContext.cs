/*
 * Resolves the web application's root directory ("~") to a physical path through the current
 * request's server utility, and is marked as the factory production target for
 * ICurrentHttpContext.
 */
using Framework.Dependencies;

using Hmi.Web.Configuration.Interfaces;

using System.Web;

namespace Hmi.Web.Configuration
{
    [FactoryProductionTarget(typeof(ICurrentHttpContext))]
    public class CurrentHttpContext : ICurrentHttpContext
    {
        public string GetRootPath()
        {
            return HttpContext.Current.Server.MapPath("~");
        }
    }
}
