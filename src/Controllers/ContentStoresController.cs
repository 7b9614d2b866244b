/*
 * Exposes HTTP endpoints to list, read, create, update and delete content stores and to upload or
 * remove each store's logo, header and background image, forwarding every operation to a content
 * store API client built by the base controller. Each action checks its arguments, where it has
 * any, and the content store license before it creates the client. Actions that build a store
 * model also need configured content store credentials and the license's tenant id and domain.
 * Only creation counts existing stores against the licensed limit, and both create and update
 * answer by re-reading the store through GetContentStore.
 */
using Renraro.ClientAPI.Models.ContentStores;
using Renraro.Lib.Exceptions;
using Renraro.Model;
using Renraro.Web.Handlers;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using require = Pims.Utils.Require;
using Pims.Web.APIServices;
using NSwag.Annotations;
using Renraro.ContentStore;
using Renraro.Security;



namespace Renraro.ClientAPI.Controllers
{
    /// <summary>
    /// The two SwaggerResponse attributes on the class document 400 and 503 problem-detail
    /// responses for every action below, in addition to each action's own 200 response.
    /// </summary>
    [SkipModelStateValidation]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ProblemDetails))]
    [SwaggerResponse(HttpStatusCode.ServiceUnavailable, typeof(ProblemDetails))]
    public class ContentStoresController : ContentStoresBaseController
    {
        [HttpGet, Route("content-stores")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ApiContentStore>))]
        public async Task<HttpResponseMessage> GetAllContentStores()
        {
            // The license check comes before the credentials check, so an unlicensed caller gets
            // an error even when no connection is configured.
            throwIfContentStoreLicenseIsInvalid();
            // The license is read here only for its tenant domain, which is attached to every
            // store in the result.
            IPimsLicense license = GetPimsLicense();

            var contentStoreCredentials = getContentStoreCredentials();
            // Missing or blank credentials yield an empty list with 200 instead of an error;
            // insert and update throw ConfigurationErrorsException in the same situation.
            if (contentStoreCredentials == null || string.IsNullOrWhiteSpace(contentStoreCredentials.ConnectionString))
            {
                return Request.CreateResponse(HttpStatusCode.OK, new List<ApiContentStore>());
            }

            var contentStoreApiClient = await createContentStoresApiClient();
            var contentStores = await contentStoreApiClient.GetAll();
            // One connection object, built from the configured connection string, is shared by
            // every wrapped store in the list.
            var contentStoreConnection = new ContentStoreApiConnection(contentStoreCredentials.ConnectionString);
            // The list is materialized with ToList so the projection runs before the response is
            // serialized.
            List<ApiContentStoreBase> result = contentStores.Select(cs =>
                new ApiContentStoreBase(cs, license.ContentStoreTenantDomain, contentStoreConnection)
            ).ToList();

            return Request.CreateResponse(HttpStatusCode.OK, result);
        }


        [HttpGet, Route("content-stores/{contentStoreId:Guid}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiContentStore))]
        public async Task<HttpResponseMessage> GetContentStore(Guid contentStoreId)
        {
            // The route constraint only matches GUID-formatted segments, so a malformed id never
            // reaches this method.
            ArgumentValidation.ThrowIfNullOrEmpty(contentStoreId, nameof(contentStoreId));
            throwIfContentStoreLicenseIsInvalid();

            var contentStoreApiClient = await createContentStoresApiClient();
            // The remote result is returned as-is with 200; no tenant domain or connection is
            // added, unlike in GetAllContentStores.
            return Request.CreateResponse(HttpStatusCode.OK, await contentStoreApiClient.GetContentStore(contentStoreId));
        }

        [HttpPost, Route("content-stores")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiContentStore))]
        public async Task<HttpResponseMessage> InsertContentStore(ApiContentStore contentStore)
        {
            ArgumentValidation.ThrowIfNull(contentStore, nameof(contentStore));
            throwIfContentStoreLicenseIsInvalid();

            // The id is assigned by the remote service: CreateContentStore returns it below, so a
            // caller-supplied id is rejected.
            if (contentStore.ContentStoreId.HasValue)
            {
                throw new Exception("To create a Content Store, The ContentStoreId nust be null");
            }

            var contentStoreCredentials = getContentStoreCredentials();
            if (contentStoreCredentials == null || string.IsNullOrWhiteSpace(contentStoreCredentials.ConnectionString))
            {
                throw new ConfigurationErrorsException("Content Store connection is not correctly configured");
            }

            var contentStoreApiClient = await createContentStoresApiClient();
            // This is the only place the store-count limit is enforced. The same client is passed
            // in so the count comes from the service the new store will be written to.
            var license = await getAndValidateContentStoreLicense(contentStoreApiClient);

            var contentStoreConnection = new ContentStoreApiConnection(contentStoreCredentials.ConnectionString);
            // Reading ContentStoreTenantId.Value cannot throw here, because the validation above
            // already rejected a missing or empty tenant id.
            var cs = contentStore.ToContentStoreModel(license.ContentStoreTenantId.Value, license.ContentStoreTenantDomain, contentStoreConnection);

            var contentStoreId = await contentStoreApiClient.CreateContentStore(cs);

            // The final response comes from GetContentStore, which repeats the argument and
            // license checks and then fetches the stored version from the remote service.
            contentStore.ContentStoreId = contentStoreId;
            return await GetContentStore(contentStoreId);
        }

        [HttpPatch, Route("content-stores/{contentStoreId:Guid}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiContentStore))]
        public async Task<HttpResponseMessage> UpdateContentStore(Guid contentStoreId, ApiContentStore contentStore)
        {
            ArgumentValidation.ThrowIfNullOrEmpty(contentStoreId, nameof(contentStoreId));
            ArgumentValidation.ThrowIfNull(contentStore, nameof(contentStore));
            throwIfContentStoreLicenseIsInvalid();

            // The body must carry an id, but only the route id is passed to UpdateContentStore
            // below.
            if (!contentStore.ContentStoreId.HasValue)
            {
                throw new Exception("To update the Content Store, The ContentStoreId is needed");
            }

            var contentStoreCredentials = getContentStoreCredentials();
            if (contentStoreCredentials == null || string.IsNullOrWhiteSpace(contentStoreCredentials.ConnectionString))
            {
                throw new ConfigurationErrorsException("Content Store connection is not correctly configured");
            }

            // Update reads the license directly rather than through
            // getAndValidateContentStoreLicense, so no store-count check runs; updating does not
            // add a store.
            var license = GetPimsLicense();
            var contentStoreApiClient = await createContentStoresApiClient();

            var contentStoreConnection = new ContentStoreApiConnection(contentStoreCredentials.ConnectionString);
            var cs = contentStore.ToContentStoreModel(license.ContentStoreTenantId.Value, license.ContentStoreTenantDomain, contentStoreConnection);

            await contentStoreApiClient.UpdateContentStore(contentStoreId, cs);

            // The update returns no model itself, so the store is fetched again and the response
            // reflects the remote state after the change.
            return await GetContentStore(contentStoreId);
        }

        [HttpDelete, Route("content-stores/{contentStoreId:Guid}")]
        [SwaggerResponse(HttpStatusCode.OK)]
        public async Task<HttpResponseMessage> DeleteContentStore(Guid contentStoreId)
        {


            ArgumentValidation.ThrowIfNullOrEmpty(contentStoreId, nameof(contentStoreId));
            throwIfContentStoreLicenseIsInvalid();

            var contentStoreApiClient = await createContentStoresApiClient();
            // Deletion is forwarded directly to the remote service; no local state is touched.
            await contentStoreApiClient.DeleteContentStore(contentStoreId);

            return Request.CreateResponse(HttpStatusCode.OK);
        }


        #region Image assets

        /// <summary>
        /// These image routes have no Guid constraint, unlike the CRUD routes. The id is converted
        /// during model binding instead.
        /// </summary>
        [HttpPost, Route("content-stores/{contentStoreId}/logo")]
        [SwaggerResponse(HttpStatusCode.OK)]
        public async Task<HttpResponseMessage> SaveContentStoreLogoImage(Guid contentStoreId, ApiContentStoreImage image)
        {
            ArgumentValidation.ThrowIfNullOrEmpty(contentStoreId, nameof(contentStoreId));
            ArgumentValidation.ThrowIfNull(image, nameof(image));

            throwIfContentStoreLicenseIsInvalid();

            // The whole image is decoded into memory. Convert.FromBase64String throws
            // FormatException on malformed Base64 and ArgumentNullException when Base64image is
            // null.
            var logoStream = new MemoryStream(Convert.FromBase64String(image.Base64image));

            var contentStoreApiClient = await createContentStoresApiClient();

            // FileParameter carries the decoded bytes together with the file name and content type
            // exactly as the client sent them.
            await contentStoreApiClient.SaveContentStoreLogoImage(contentStoreId, new FileParameter(logoStream, image.FileName, image.ContentType));

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpDelete, Route("content-stores/{contentStoreId}/logo/")]
        [SwaggerResponse(HttpStatusCode.OK)]
        public async Task<HttpResponseMessage> DeleteContentStoreLogoImage(Guid contentStoreId)
        {

            ArgumentValidation.ThrowIfNullOrEmpty(contentStoreId, nameof(contentStoreId));

            throwIfContentStoreLicenseIsInvalid();

            var contentStoreApiClient = await createContentStoresApiClient();

            // The logo delete needs only the id and sends no body to the remote service.
            await contentStoreApiClient.DeleteContentStoreLogoImage(contentStoreId);

            return Request.CreateResponse(HttpStatusCode.OK);
        }


        [HttpPost, Route("content-stores/{contentStoreId}/header")]
        [SwaggerResponse(HttpStatusCode.OK)]
        public async Task<HttpResponseMessage> SaveContentStoreHeaderImage(Guid contentStoreId, ApiContentStoreImage image)
        {

            ArgumentValidation.ThrowIfNullOrEmpty(contentStoreId, nameof(contentStoreId));
            ArgumentValidation.ThrowIfNull(image, nameof(image));

            throwIfContentStoreLicenseIsInvalid();

            // The header upload follows the same decode-then-forward sequence as the logo upload,
            // but uses the header endpoint of the client.
            var headerStream = new MemoryStream(Convert.FromBase64String(image.Base64image));

            var contentStoreApiClient = await createContentStoresApiClient();

            await contentStoreApiClient.SaveContentStoreHeaderImage(contentStoreId, new FileParameter(headerStream, image.FileName, image.ContentType));

            return Request.CreateResponse(HttpStatusCode.OK);
        }


        [HttpDelete, Route("content-stores/{contentStoreId}/header")]
        [SwaggerResponse(HttpStatusCode.OK)]
        public async Task<HttpResponseMessage> DeleteContentStoreHeaderImage(Guid contentStoreId)
        {

            ArgumentValidation.ThrowIfNullOrEmpty(contentStoreId, nameof(contentStoreId));

            throwIfContentStoreLicenseIsInvalid();

            var contentStoreApiClient = await createContentStoresApiClient();

            await contentStoreApiClient.DeleteContentStoreHeaderImage(contentStoreId);

            return Request.CreateResponse(HttpStatusCode.OK);
        }


        [HttpPost, Route("content-stores/{contentStoreId}/background")]
        [SwaggerResponse(HttpStatusCode.OK)]
        public async Task<HttpResponseMessage> SaveContentStoreBackgroundImage(Guid contentStoreId, ApiContentStoreImage image)
        {

            ArgumentValidation.ThrowIfNullOrEmpty(contentStoreId, nameof(contentStoreId));
            ArgumentValidation.ThrowIfNull(image, nameof(image));

            throwIfContentStoreLicenseIsInvalid();

            // The background upload uses the same decode-then-forward sequence as the logo and
            // header uploads.
            var bgStream = new MemoryStream(Convert.FromBase64String(image.Base64image));


            var contentStoreApiClient = await createContentStoresApiClient();

            await contentStoreApiClient.SaveContentStoreBackgroundImage(contentStoreId, new FileParameter(bgStream, image.FileName, image.ContentType));

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpDelete, Route("content-stores/{contentStoreId}/background")]
        [SwaggerResponse(HttpStatusCode.OK)]
        public async Task<HttpResponseMessage> DeleteContentStoreBackgroundImage(Guid contentStoreId)
        {
            ArgumentValidation.ThrowIfNullOrEmpty(contentStoreId, nameof(contentStoreId));
            throwIfContentStoreLicenseIsInvalid();

            var contentStoreApiClient = await createContentStoresApiClient();

            // The background delete mirrors the logo and header deletes: validate, check the
            // license, then forward the id.
            await contentStoreApiClient.DeleteContentStoreBackgroundImage(contentStoreId);

            return Request.CreateResponse(HttpStatusCode.OK);
        }
        #endregion

        /// <summary>
        /// The license checks run in order: the license exists, then it has a non-empty tenant id,
        /// then it has a non-blank tenant domain, then the store count is within the limit. The
        /// first failure throws ContentStoreLicenseException, and the remote call for the count is
        /// made only if the first three checks pass.
        /// </summary>
        private async Task<IPimsLicense> getAndValidateContentStoreLicense(ContentStore.ContentStoreApi contentStoreApiClient)
        {
            var license = GetPimsLicense();

            if (license == null)
            {
                throw new ContentStoreLicenseException("Invalid Content Store license - License was not found.");
            }

            //Checking license
            if (!license.ContentStoreTenantId.HasValue || license.ContentStoreTenantId.Value == Guid.Empty)
            {
                throw new ContentStoreLicenseException("Invalid Content Store license - Tenant is not configured.");
            }

            if (string.IsNullOrWhiteSpace(license.ContentStoreTenantDomain))
            {
                throw new ContentStoreLicenseException("Invalid Content Store license - Tenant subdomain is not configured.");
            }

            // An unlimited license skips the remote GetAll call entirely, so no count request is
            // made.
            if (!license.UnlimitedContentStores)
            {
                var contentStoresCount = (await contentStoreApiClient.GetAll()).Count;
                // The comparison uses >= because the check runs before the new store is added. For
                // example, with NumberOfContentStores 3 and 2 existing stores, 2 >= 3 is false and
                // a third store may be created; with 3 existing stores, 3 >= 3 throws.
                if (contentStoresCount >= license.NumberOfContentStores)
                {
                    throw new ContentStoreLicenseException("Invalid Content Store license - Number of licensed stores exceeded.");
                }
            }

            // The caller relies on this returned license for the tenant id and domain when
            // building the new store model.
            return license;
        }
    }
}
