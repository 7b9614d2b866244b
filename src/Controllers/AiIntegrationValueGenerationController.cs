/*
 * Serves AI value generation and its template catalogue over HTTP. The generation endpoint reads
 * the OpenAI part of the cached AI settings, builds an OpenAiService from it, and passes the
 * session, the service and the converted request to AiValueGenerationLogic. The resolved-prompt
 * endpoint calls the same logic class for the prompt only and builds no service. The remaining
 * endpoints read, create, update and delete value-generation templates through the data layer,
 * converting between model and Api types in both directions. Reads need only a session, while
 * create, update and delete go through CreateSesInfoAndCheckManageAiIntegrationRole.
 */
using NSwag.Annotations;
using Renraro.Ai.OpenAi.Services;
using Renraro.ClientAPI.Models.AiIntegrations;
using Renraro.Lib.Exceptions;
using Renraro.Logic.AiIntegration;
using Renraro.Web.Handlers;
using Pims.Web.Authentication;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace Renraro.ClientAPI.Controllers
{
    [SkipModelStateValidation]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(Pims.Web.APIServices.ProblemDetails))]
    [SwaggerResponse(HttpStatusCode.ServiceUnavailable, typeof(Pims.Web.APIServices.ProblemDetails))]
    public class AiIntegrationValueGenerationController : BaseController
    {
        /// <summary>
        /// Generate output from the given request.
        /// </summary>
        [HttpPost]
        [Route("ai-integration/value-generation")]
        [RenraroJwtAuthentication]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiAiIntegrationValueGenerationResult))]
        public async Task<HttpResponseMessage> GetValueGeneration(ApiAiIntegrationValueGeneration valueGeneration)
        {
            // The null check comes before any session is created, so an empty body fails without
            // touching the cache or the data layer.
            ArgumentValidation.ThrowIfNull(valueGeneration, "valueGeneration");

            var sesInfo = CreateSesInfo();
            // These settings come from the session cache rather than from SettingsDb as in the
            // settings controller. Because of the null-conditional, openAiSettings is null when no
            // settings are cached, and that null is passed to the OpenAiService constructor.
            var openAiSettings = sesInfo.Cache.Settings.Get<Model.AiIntegrationSettings>()?.OpenAi;
            var openAi = new OpenAiService(openAiSettings);

            // The logic call is awaited so the request stays asynchronous while generation runs;
            // the model result is then wrapped in the Api result type.
            var result = new ApiAiIntegrationValueGenerationResult(await AiValueGenerationLogic.ValueGeneration(sesInfo, openAi, valueGeneration.ToModel()));

            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [HttpPost]
        [Route("ai-integration/value-generation/resolved-prompt")]
        [RenraroJwtAuthentication]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiAiIntegrationValueGenerationResult))]
        public HttpResponseMessage GetValueGenerationResolvedPrompt(ApiAiIntegrationValueGeneration valueGeneration)
        {
            ArgumentValidation.ThrowIfNull(valueGeneration, "valueGeneration");

            // This takes the same request type as value generation but calls only the synchronous
            // prompt-resolution step, so no OpenAI settings are read and no service is built.
            var result = new ApiAiIntegrationValueGenerationResult(AiValueGenerationLogic.ValueGenerationResolvedPrompt(CreateSesInfo(), valueGeneration.ToModel()));

            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [HttpGet]
        [Route("ai-integration/value-generation/templates")]
        [RenraroJwtAuthentication]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ApiAiValueGenerationTemplate>))]
        public HttpResponseMessage GetAllValueGenerationTemplates()
        {
            var allValueGenerationTemplates = CreateSesInfo().DAL.AiValueGenerationTemplates.GetAll();

            // Select is deferred, so each template is converted to ApiAiValueGenerationTemplate
            // only when the response body is enumerated for writing.
            return Request.CreateResponse(HttpStatusCode.OK, allValueGenerationTemplates.Select(t => new ApiAiValueGenerationTemplate(t)));
        }

        [HttpGet]
        [Route("ai-integration/value-generation/{basefeature}/templates")]
        [RenraroJwtAuthentication]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ApiAiValueGenerationTemplate>))]
        public HttpResponseMessage GetAllValueGenerationTemplatesForBaseFeature(int basefeature)
        {
            // This filters by base feature only; the next endpoint narrows the result further by
            // feature id.
            var allValueGenerationTemplates = CreateSesInfo().DAL.AiValueGenerationTemplates.GetAllForBaseFeature(basefeature);

            return Request.CreateResponse(HttpStatusCode.OK, allValueGenerationTemplates.Select(t => new ApiAiValueGenerationTemplate(t)));
        }

        [HttpGet]
        [Route("ai-integration/value-generation/{baseFeatureId}/templates/{featureId}")]
        [RenraroJwtAuthentication]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ApiAiValueGenerationTemplate>))]
        public HttpResponseMessage GetAllValueGenerationTemplatesForBaseFeatureAndFeatureId(int baseFeatureId, int featureId)
        {
            var allValueGenerationTemplates = CreateSesInfo().DAL.AiValueGenerationTemplates.GetAllForBaseFeatureAndFeature(baseFeatureId, featureId);

            return Request.CreateResponse(HttpStatusCode.OK, allValueGenerationTemplates.Select(t => new ApiAiValueGenerationTemplate(t)));
        }


        [HttpGet]
        [Route("ai-integration/value-generation/templates/{id}")]
        [RenraroJwtAuthentication]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiAiValueGenerationTemplate))]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(string))]
        public HttpResponseMessage GetValueGenerationTemplate(int id)
        {
            var template = CreateSesInfo().DAL.AiValueGenerationTemplates.Get(id);
            // A null lookup result is turned into an exception whose message carries the requested
            // id, for example "Template with id 7 not found".
            ArgumentValidation.ThrowIfNull(template, "template", $"Template with id {id} not found");

            return Request.CreateResponse(HttpStatusCode.OK, new ApiAiValueGenerationTemplate(template));
        }


        [HttpPost]
        [Route("ai-integration/value-generation/templates")]
        [RenraroJwtAuthentication]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiAiValueGenerationTemplate))]
        public HttpResponseMessage CreateValueGenerationTemplate(ApiAiValueGenerationTemplate template)
        {
            ArgumentValidation.ThrowIfNull(template, "template");

            // The role check happens before the insert, and the response echoes the record
            // returned by Insert rather than the request body.
            var insertedTemplate = CreateSesInfoAndCheckManageAiIntegrationRole().DAL.AiValueGenerationTemplates.Insert(template.ToModel());

            return Request.CreateResponse(HttpStatusCode.OK, new ApiAiValueGenerationTemplate(insertedTemplate));
        }

        [HttpPut]
        [Route("ai-integration/value-generation/templates")]
        [RenraroJwtAuthentication]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiAiValueGenerationTemplate))]
        public HttpResponseMessage UpdateValueGenerationTemplate(ApiAiValueGenerationTemplate template)
        {
            ArgumentValidation.ThrowIfNull(template, "template");

            // The template to change is identified only by the request body, because this route
            // carries no id.
            var updatedTemplate = CreateSesInfoAndCheckManageAiIntegrationRole().DAL.AiValueGenerationTemplates.Update(template.ToModel());

            return Request.CreateResponse(HttpStatusCode.OK, new ApiAiValueGenerationTemplate(updatedTemplate));
        }

        [HttpDelete]
        [Route("ai-integration/value-generation/templates/{id}")]
        [RenraroJwtAuthentication]
        [SwaggerResponse(HttpStatusCode.OK, typeof(void))]
        public HttpResponseMessage DeleteValueGenerationTemplate(int id)
        {
            // Delete returns nothing to pass back, so OK is sent with an empty body; the role
            // check runs before the delete.
            CreateSesInfoAndCheckManageAiIntegrationRole().DAL.AiValueGenerationTemplates.Delete(id);

            return Request.CreateResponse(HttpStatusCode.OK);
        }
    }
}
