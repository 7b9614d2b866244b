/*
 * On application start, applies WebApiConfig's registration to the global Web API configuration.
 */
using System.Web;
using System.Web.Http;
using System.Web.Routing;

namespace Renraro.ClientAPI
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
