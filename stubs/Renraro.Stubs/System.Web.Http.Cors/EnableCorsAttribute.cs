// Stand-in for the package Microsoft.AspNet.WebApi.Cors, which NuGet does not serve here:
// the CORS policy of an action or controller, and of the whole API when passed to config.EnableCors.
using System;

namespace System.Web.Http.Cors
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class EnableCorsAttribute : Attribute
    {
        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            Origins = origins;
            Headers = headers;
            Methods = methods;
        }

        public string Origins { get; }

        public string Headers { get; }

        public string Methods { get; }
    }
}
