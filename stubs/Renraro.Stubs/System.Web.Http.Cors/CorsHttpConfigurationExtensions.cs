// Stand-in for the package Microsoft.AspNet.WebApi.Cors, which NuGet does not serve here:
// adds the CORS headers of the default policy to the answers of requests with an Origin, and answers preflights.
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Cors;

namespace System.Web.Http
{
    public static class CorsHttpConfigurationExtensions
    {
        public static void EnableCors(this HttpConfiguration httpConfiguration, EnableCorsAttribute defaultPolicyProvider)
        {
            // Only this default policy applies; the real package also reads EnableCors attributes
            // on controllers and actions.
            httpConfiguration.MessageHandlers.Add(new CorsHandler(defaultPolicyProvider));
        }

        private class CorsHandler : DelegatingHandler
        {
            private readonly EnableCorsAttribute policy;

            public CorsHandler(EnableCorsAttribute policy)
            {
                this.policy = policy;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (!request.Headers.TryGetValues("Origin", out var origins))
                {
                    return await base.SendAsync(request, cancellationToken);
                }
                var origin = origins.First();
                // A preflight from a disallowed origin passes on here, whereas the real package
                // answers it with 400.
                if (policy.Origins != "*" && !policy.Origins.Split(',').Select(o => o.Trim()).Contains(origin))
                {
                    return await base.SendAsync(request, cancellationToken);
                }
                var isPreflight = request.Method == HttpMethod.Options && request.Headers.Contains("Access-Control-Request-Method");
                var response = isPreflight ? request.CreateResponse(HttpStatusCode.OK) : await base.SendAsync(request, cancellationToken);
                response.Headers.Add("Access-Control-Allow-Origin", policy.Origins == "*" ? "*" : origin);
                if (isPreflight)
                {
                    response.Headers.Add("Access-Control-Allow-Methods", policy.Methods == "*" ? request.Headers.GetValues("Access-Control-Request-Method").First() : policy.Methods);
                    if (request.Headers.TryGetValues("Access-Control-Request-Headers", out var headers))
                    {
                        response.Headers.Add("Access-Control-Allow-Headers", policy.Headers == "*" ? string.Join(",", headers) : policy.Headers);
                    }
                }
                return response;
            }
        }
    }
}
