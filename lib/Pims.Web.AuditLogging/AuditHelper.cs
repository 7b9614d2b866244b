using System.Net.Http;
using System.Web;

namespace Pims.Web.AuditLogging
{
    /// <summary>
    /// What the audit log records of a request
    /// </summary>
    public static class AuditHelper
    {
        public static string GetClientIpAddress(HttpRequestMessage request) =>
            request.Properties.TryGetValue("MS_HttpContext", out var context) ? ((HttpContextBase)context).Request.UserHostAddress : null;
    }
}
