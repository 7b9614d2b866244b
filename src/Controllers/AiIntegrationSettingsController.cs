/*
 * Exposes the AI integration settings over HTTP. A GET reads the stored AiIntegrationSettings
 * record and wraps it in ApiAiIntegrationSettings, and a PATCH merges the incoming fields onto the
 * stored record before saving it.
 */
using NSwag.Annotations;
using Renraro.ClientAPI.Models.AiIntegrations;
using Renraro.Lib.Exceptions;
using Renraro.Model;
using Renraro.Web.Handlers;
using Pims.Web.Authentication;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Renraro.ClientAPI.Controllers
{
    [SkipModelStateValidation]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(Pims.Web.APIServices.ProblemDetails))]
    [SwaggerResponse(HttpStatusCode.ServiceUnavailable, typeof(Pims.Web.APIServices.ProblemDetails))]
    public class AiIntegrationSettingsController : BaseController
    {
        /// <summary>
        /// Get AI Integration Settings.
        /// </summary>
        [HttpGet]
        [Route("ai-integration/settings")]
        [RenraroJwtAuthentication]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiAiIntegrationSettings))]
        public HttpResponseMessage GetAiIntegrationSettings()
        {
            // Reading only needs a plain session, while saving below goes through the
            // role-checking session factory.
            var settings = CreateSesInfo().DAL.SettingsDb.GetOrDefault<AiIntegrationSettings>();

            return Request.CreateResponse(HttpStatusCode.OK, new ApiAiIntegrationSettings(settings));
        }

        /// <summary>
        /// Save AI Integration Settings.
        /// </summary>
        [HttpPatch]
        [Route("ai-integration/settings")]
        [RenraroJwtAuthentication]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiAiIntegrationSettings))]
        public HttpResponseMessage SaveAiIntegrationSettings(ApiAiIntegrationSettings settings)
        {
            ArgumentValidation.ThrowIfNull(settings, "settings");

            // The role check runs after the null check, so a missing body is rejected before
            // permissions are tested.
            var sesInfo = CreateSesInfoAndCheckManageAiIntegrationRole();

            // The stored record is loaded first so that ToPatchModel can merge the request onto
            // it. The response is then built from what Save returns, not from the request body.
            var currentSettings = sesInfo.DAL.SettingsDb.Get<AiIntegrationSettings>();
            var updatedSettings = sesInfo.DAL.SettingsDb.Save<AiIntegrationSettings>(settings.ToPatchModel(currentSettings));

            return Request.CreateResponse(HttpStatusCode.OK, new ApiAiIntegrationSettings(updatedSettings));
        }
    }
}
