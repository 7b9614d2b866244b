// Stand-in for the package Microsoft.Owin.Cors, which NuGet does not serve here: CORS headers for the requests under a mapped path.
using Owin;

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        /// <summary>
        /// AllowAll carries no policy in this stub and UseCors ignores its options, unlike
        /// Microsoft.Owin.Cors.
        /// </summary>
        public static CorsOptions AllowAll { get; } = new CorsOptions();
    }
}

namespace Owin
{
    public static class CorsExtensions
    {
        /// <summary>
        /// Allows every origin, method and header; answers the preflight requests
        /// </summary>
        public static IAppBuilder UseCors(this IAppBuilder app, Microsoft.Owin.Cors.CorsOptions options) => app.Use((context, path) =>
        {
            var origin = context.Request.Headers["Origin"];
            if (origin == null)
            {
                return false;
            }
            context.Response.AppendHeader("Access-Control-Allow-Origin", origin);
            context.Response.AppendHeader("Access-Control-Allow-Credentials", "true");
            if (context.Request.HttpMethod != "OPTIONS" || context.Request.Headers["Access-Control-Request-Method"] == null)
            {
                return false;
            }
            context.Response.AppendHeader("Access-Control-Allow-Methods", context.Request.Headers["Access-Control-Request-Method"]);
            context.Response.AppendHeader("Access-Control-Allow-Headers", context.Request.Headers["Access-Control-Request-Headers"] ?? "");
            return true;
        });
    }
}
