// Stand-in for NSwag.Annotations' SwaggerResponseAttribute: the served version (14.x) lacks the (HttpStatusCode) form and the
// argument named type that the controllers use. Compiled into the web project (Compile Include), where it wins over the package's type.
using System;
using System.Net;

namespace NSwag.Annotations
{
    /// <summary>
    /// A response that an action or the actions of a controller can answer, with the type of its body
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerResponseAttribute : Attribute
    {
        public SwaggerResponseAttribute(HttpStatusCode httpStatusCode, Type type = null)
        {
            StatusCode = ((int)httpStatusCode).ToString();
            Type = type;
        }

        public string StatusCode { get; }

        public Type Type { get; }
    }
}
