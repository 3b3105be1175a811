/*
 * Web API setup: controllers are routed only through their route attributes, since no convention
 * route is mapped, and Web API is then added to the OWIN app.
 */
using Owin;
using System.Web.Http;

namespace NetNetAdminScheduler.WEBAPI
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            HttpConfiguration config = new HttpConfiguration();
            config.MapHttpAttributeRoutes();
            app.UseWebApi(config);
        }
    }
}
