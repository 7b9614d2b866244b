/*
 * Turns exceptions that carry ProblemDetails into responses built from those details; all other
 * exceptions go to the base filter's handling.
 */
using Renraro.ContentStore;
using Renraro.Web.Handlers;
using System;
using System.Net.Http;
using System.Web.Http.Filters;

namespace Renraro.ClientAPI.Handlers
{
    public class ClientApiExceptionFilter : ExceptionFilter
    {
        public override void OnException(HttpActionExecutedContext context)
        {
            // Without a context there is nothing to attach a response to.
            if (context is null)
            {
                return;
            }

            var exception = context.Exception;
            if (exception is ApiException<ProblemDetails> problemDetailsException)
            {
                var problemDetails = problemDetailsException.Result;
                // The response status comes from the problem details themselves, not from the
                // exception type.
                context.Response = CreateProblemDetailsResponseMessage(problemDetails.Status, problemDetails);
            }
            else
            {
                base.OnException(context);
            }
        }
    }
}
