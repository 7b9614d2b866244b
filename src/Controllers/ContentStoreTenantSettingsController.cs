/*
 * Exposes HTTP endpoints to read, create, replace and delete the current tenant's content-store
 * settings, and to upload or remove its logo, favicon and background images. Every action calls
 * throwIfContentStoreLicenseIsInvalid, builds a client with createTenantSettingsApiClient, and
 * forwards the call with TenantId. Create and update then call GetTenantSettings, so their
 * response is what the settings service returns after the write, not the request body. Image
 * uploads arrive as base64 text and are decoded into an in-memory stream before being passed on as
 * a file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using NSwag.Annotations;
using Renraro.ClientAPI.Models.ContentStores;
using Renraro.ContentStore;
using Renraro.Lib.Exceptions;
using Renraro.Web.Handlers;
using Pims.Web.APIServices;

namespace Renraro.ClientAPI.Controllers
{
    /// <summary>
    /// Actions that take a body check it for null themselves instead of relying on these class
    /// attributes.
    /// </summary>
    [SkipModelStateValidation]
    [SwaggerResponse(HttpStatusCode.BadRequest, type: typeof(ProblemDetails))]
    [SwaggerResponse(HttpStatusCode.ServiceUnavailable, type: typeof(ProblemDetails))]
    public class ContentStoreTenantSettingsController : ContentStoresBaseController
    {
        [HttpGet]
        [Route("content-stores/tenant/settings")]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(ApiContentStoreTenantSettings))]
        public async Task<HttpResponseMessage> GetTenantSettings()
        {
            // The check runs before the client is built, so a failure here means no remote call is
            // made.
            throwIfContentStoreLicenseIsInvalid();
            
            var client = await createTenantSettingsApiClient();
            // The null-forgiving operator only quiets the compiler; if TenantId holds no value,
            // reading Value throws at runtime instead of sending a request.
            var tenantSettings = await client.GetTenantSettings(TenantId!.Value);

            // The service result is wrapped in the API model before it is serialized, so callers
            // get the same shape that create and update return.
            return Request.CreateResponse(HttpStatusCode.OK, new ApiContentStoreTenantSettings(tenantSettings));
        }
        
        [HttpPost]
        [Route("content-stores/tenant/settings")]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(ApiContentStoreTenantSettings))]
        public async Task<HttpResponseMessage> CreateTenantSettings(ApiContentStoreTenantSettings settings)
        {
            // The null argument is checked before the license, so a missing body is reported even
            // when the license check would also fail.
            ArgumentValidation.ThrowIfNull(settings, "settings");
            throwIfContentStoreLicenseIsInvalid();
            
            var client = await createTenantSettingsApiClient();
            await client.CreateTenantSettings(TenantId!.Value, settings.ToModel());
            
            // Reading the settings back means a second remote call and a second license check; if
            // that read fails, the caller gets an error even though the create succeeded.
            return await GetTenantSettings();
        }

        [HttpPut]
        [Route("content-stores/tenant/settings")]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(ApiContentStoreTenantSettings))]
        public async Task<HttpResponseMessage> UpdateTenantSettings(ApiContentStoreTenantSettings settings)
        {
            ArgumentValidation.ThrowIfNull(settings, "settings");
            throwIfContentStoreLicenseIsInvalid();

            var client = await createTenantSettingsApiClient();
            // The whole settings object goes to the service in one call, and the fresh copy is
            // then read back in the same way as in CreateTenantSettings.
            await client.UpdateTenantSettings(TenantId!.Value, settings.ToModel());
            
            return await GetTenantSettings();
        }
        
        [HttpDelete]
        [Route("content-stores/tenant/settings")]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(void))]
        public async Task<HttpResponseMessage> DeleteTenantSettings()
        {
            throwIfContentStoreLicenseIsInvalid();
            
            var client = await createTenantSettingsApiClient();
            await client.DeleteTenantSettings(TenantId!.Value);
            
            // The delete returns 200 with an empty body, matching the void response type declared
            // above.
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        
        [HttpPost]
        [Route("content-stores/tenant/settings/logo")]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(void))]
        public async Task<HttpResponseMessage> SaveTenantSettingsLogo(ApiContentStoreImage image)
        {
            ArgumentValidation.ThrowIfNull(image, "image");
            throwIfContentStoreLicenseIsInvalid();

            // Convert.FromBase64String throws on malformed input, and on a null Base64image the
            // null-forgiving operator does not prevent an exception either. Every four base64
            // characters decode to at most three bytes, and the new stream starts at position
            // zero.
            var stream = new MemoryStream(Convert.FromBase64String(image.Base64image!));
            
            var client = await createTenantSettingsApiClient();
            // FileName and ContentType are passed through from the request unchanged, with no
            // checks here.
            await client.SaveLogo(TenantId!.Value, new FileParameter(stream, image.FileName, image.ContentType));
            
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        
        [HttpDelete]
        [Route("content-stores/tenant/settings/logo")]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(void))]
        public async Task<HttpResponseMessage> DeleteTenantSettingsLogo()
        {
            throwIfContentStoreLicenseIsInvalid();
            
            var client = await createTenantSettingsApiClient();
            await client.DeleteLogo(TenantId!.Value);
            
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        
        [HttpPost]
        [Route("content-stores/tenant/settings/favicon")]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(void))]
        public async Task<HttpResponseMessage> SaveTenantSettingsFavIcon(ApiContentStoreImage image)
        {
            ArgumentValidation.ThrowIfNull(image, "image");
            throwIfContentStoreLicenseIsInvalid();

            // Decoded the same way as the logo, with the same exceptions on bad or missing base64
            // text.
            var stream = new MemoryStream(Convert.FromBase64String(image.Base64image!));
            
            var client = await createTenantSettingsApiClient();
            await client.SaveFavIcon(TenantId!.Value, new FileParameter(stream, image.FileName, image.ContentType));
            
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        
        [HttpDelete]
        [Route("content-stores/tenant/settings/favicon")]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(void))]
        public async Task<HttpResponseMessage> DeleteTenantSettingsFavIcon()
        {
            throwIfContentStoreLicenseIsInvalid();
            
            var client = await createTenantSettingsApiClient();
            await client.DeleteFavIcon(TenantId!.Value);
            
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        
        [HttpPost]
        [Route("content-stores/tenant/settings/background")]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(void))]
        public async Task<HttpResponseMessage> SaveTenantSettingsBackground(ApiContentStoreImage image)
        {
            ArgumentValidation.ThrowIfNull(image, "image");
            throwIfContentStoreLicenseIsInvalid();

            // Decoded the same way as the logo and favicon uploads; only the client method called
            // below differs.
            var stream = new MemoryStream(Convert.FromBase64String(image.Base64image!));
            
            var client = await createTenantSettingsApiClient();
            await client.SaveBackground(TenantId!.Value, new FileParameter(stream, image.FileName, image.ContentType));
            
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        
        [HttpDelete]
        [Route("content-stores/tenant/settings/background")]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(void))]
        public async Task<HttpResponseMessage> DeleteTenantSettingsBackground()
        {
            throwIfContentStoreLicenseIsInvalid();
            
            var client = await createTenantSettingsApiClient();
            // As with the other image deletes, nothing is read back, and success is just an empty
            // 200.
            await client.DeleteBackground(TenantId!.Value);
            
            return Request.CreateResponse(HttpStatusCode.OK);
        }
    }
}
