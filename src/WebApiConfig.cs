/*
 * Sets up the global Web API pipeline at startup: CORS, JSON formatting, global filters and
 * attribute routing.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Renraro.Web.Handlers;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Filters;
using System.Web.Http.Routing;
using System.Web.Http.Validation;

namespace Renraro.ClientAPI
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Allows any origin, any request header and any HTTP method.
            var cors = new EnableCorsAttribute("*", "*", "*");
            config.EnableCors(cors);

            config.Formatters.JsonFormatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            // Keeps Json.NET as the serializer so the camel-case and enum settings take effect.
            config.Formatters.JsonFormatter.UseDataContractJsonSerializer = false;
            config.Formatters.JsonFormatter.SerializerSettings.Converters.Add(new StringEnumConverter());

            config.Filters.Add(new Handlers.ClientApiExceptionFilter());
            config.Filters.Add(new ModelStateValidationFilter());

            // Web API routes
            config.MapHttpAttributeRoutes();

            // Requests whose path matches a physical file still go through routing instead of
            // being served directly.
            System.Web.Routing.RouteTable.Routes.RouteExistingFiles = true;
        }
    }
}
