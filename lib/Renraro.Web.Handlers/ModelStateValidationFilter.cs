using System;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Renraro.Web.Handlers
{
    /// <summary>
    /// Answers 400 with the model state errors when the bound model is invalid,
    /// unless the action or its controller has [SkipModelStateValidation]
    /// </summary>
    public class ModelStateValidationFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            if (!actionContext.ModelState.IsValid
                && actionContext.ActionDescriptor.GetCustomAttributes<SkipModelStateValidationAttribute>().Count == 0
                && actionContext.ControllerContext.ControllerDescriptor.GetCustomAttributes<SkipModelStateValidationAttribute>().Count == 0)
            {
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, actionContext.ModelState);
            }
        }
    }

    /// <summary>
    /// Turns off the model state validation for an action or a controller
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class SkipModelStateValidationAttribute : Attribute
    {
    }
}
