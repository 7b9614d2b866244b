/*
 * Maps exceptions thrown by Web API actions to HTTP responses with an application/problem+json
 * body. OnException picks the status from the exception type and builds a ProblemDetails whose
 * Title is the enum name, such as "NotFound", and whose Detail is the exception message. The
 * helper serialises it with the global JSON formatter.
 */
using Pims;
using Renraro.Lib.Exceptions;
using Renraro.Lib.Exceptions.Pims;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Filters;

namespace Renraro.Web.Handlers
{
    /// <summary>
    /// Turns the exceptions of the actions into problem details answers: not found 404, invalid arguments 400,
    /// missing roles and licence refusals 403, sign-in 401, others 500; an HttpResponseException keeps the answer it carries
    /// </summary>
    public class ExceptionFilter : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext context)
        {
            var exception = context.Exception;
            // Checked first, so a response an action supplies explicitly is passed on untouched
            // instead of being wrapped.
            if (exception is HttpResponseException responseException)
            {
                context.Response = responseException.Response;
                return;
            }
            // The first matching test wins. Subclasses count too, so an ArgumentNullException,
            // being an ArgumentException, gives 400.
            var status = exception is NotFoundException ? HttpStatusCode.NotFound
                : exception is ArgumentException ? HttpStatusCode.BadRequest
                : exception is UserRoleException || exception is PimsLicenseException ? HttpStatusCode.Forbidden
                : exception is UnauthorizedAccessException ? HttpStatusCode.Unauthorized
                : HttpStatusCode.InternalServerError;
            context.Response = CreateProblemDetailsResponseMessage((int)status,
                new ProblemDetails { Status = (int)status, Title = status.ToString(), Detail = exception.Message });
        }

        protected HttpResponseMessage CreateProblemDetailsResponseMessage(int? statusCode, object problemDetails)
        {
            // A null status falls back to 500.
            return new HttpResponseMessage((HttpStatusCode)(statusCode ?? 500))
            {
                Content = new ObjectContent(problemDetails.GetType(), problemDetails,
                    GlobalConfiguration.Configuration.Formatters.JsonFormatter, "application/problem+json"),
            };
        }
    }
}
