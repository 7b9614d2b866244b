/*
 * Serves license data over HTTP in four ways. Two anonymous GET routes set the request culture and
 * return the license from GetPimsLicense(), either in full or in a reduced public shape. An
 * authenticated GET reports current usage counts read from the session cache. An authenticated
 * POST downloads a license from the license service, validates it, saves it through the DAL and
 * answers with the license in the same shape as the full GET route.
 */
using Newtonsoft.Json;
using Renraro.ClientAPI.Models.License;
using Renraro.Lib.Exceptions;
using Renraro.Lib.Security;
using Renraro.Web.Handlers;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using NSwag.Annotations;
using Pims;
using Pims.Web.Authentication;
using Renraro.Model;
using System.Net.Http;
using System.Net;
using Renraro.Lib.Security.Pims;
using Renraro.Lib.License;
using System;
using Renraro.Lib.Exceptions.Pims;

namespace Renraro.ClientAPI.Controllers
{
    [SkipModelStateValidation]
    public class LicensesController : BaseController
    {
        /// <summary>
        /// Licenses
        /// </summary>
        /// <returns>ApiPimsLicense</returns>
        [AllowAnonymous]
        [HttpGet]
        [Route(ApiRestPaths.LICENSES)]
        public ApiPimsLicense Licenses([FromUri] string language)
        {
            // The culture is set before the license is read and wrapped, so the response is built
            // under the requested language.
            InitializeCulture(language);
            return new ApiPimsLicense(GetPimsLicense());
        }

        /// <summary>
        /// Licenses (public properties)
        /// </summary>
        /// <returns>ApiPimsPublicLicense</returns>
        [AllowAnonymous]
        [HttpGet]
        [Route(ApiRestPaths.LICENSES_SUPPLIER_PORTAL)]
        public ApiPimsPublicLicense LicensesSupplierPortal([FromUri] string language)
        {
            InitializeCulture(language);
            // This reads the same license as Licenses but wraps it in ApiPimsPublicLicense, the
            // reduced shape served on the supplier-portal route.
            return new ApiPimsPublicLicense(GetPimsLicense());
        }

        /// <summary>
        /// Licenses
        /// </summary>
        /// <returns>ApiLicenseRestictionsStatus</returns>
        [RenraroJwtAuthentication]
        [HttpGet]
        [Route(ApiRestPaths.LICENSES_STATUS)]
        public ApiLicenseRestictionsStatus LicenseRestrictionsStatus()
        {
            var sesInfo = CreateSesInfo();

            // Every count is copied from the session's Cache statistics objects. No per-request
            // counting happens here.
            return new ApiLicenseRestictionsStatus()
            {
                Items = new ApiLicenseRestictionsItemsStatus()
                {
                    CurrentSkuCount = sesInfo.Cache.ItemStatistics.SkuCount,
                    CurrentSupplierItemsCount = sesInfo.Cache.ItemStatistics.SupplierItemsCount
                },
                Languages = new ApiLicenseRestictionsLanguagesStatus()
                {
                    ActiveLanguagesCount = sesInfo.Cache.LanguageStatistics.ActiveLanguagesCount
                },
                Users = new ApiLicenseRestictionsUserStatus()
                {
                    ActiveAdministratorsCount = sesInfo.Cache.UserStatistics.AdministratorCount,
                    ActiveEditorsCount = sesInfo.Cache.UserStatistics.EditorCount,
                    ActiveReadersCount = sesInfo.Cache.UserStatistics.ReaderCount
                }
            };
        }


        /// <summary>
        /// Request to get the licence from the license service and installs it
        /// </summary>
        /// <returns>ApiPimsLicense</returns>
        [RenraroJwtAuthentication]
        [HttpPost]
        [Route(ApiRestPaths.LICENSES_UPDATE)]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(ApiPimsLicense))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, typeof(string))]
        public async Task<HttpResponseMessage> UpdateLicense([FromBody] ApiPimsLicenseKey licenseKey)
        {
            var sesInfo = CreateSesInfo();

            string licenseId = licenseKey?.Id;
            string licenseHolderName = licenseKey?.LicenseHolderName;

            // If the body is null or either field is empty, both values are taken from the
            // installed license, so the id and holder name always come from one source. For
            // example, a body with Id "X" and an empty holder name renews the installed license's
            // id and ignores "X".
            if (string.IsNullOrEmpty(licenseId) || string.IsNullOrEmpty(licenseHolderName))
            {
                licenseId = sesInfo.License.ID;
                licenseHolderName = sesInfo.License.LicenseHolderName;
            }

            var pimsLicense = await RenraroLicenseServiceClient.DownloadLicense(sesInfo.SystemIdentity, licenseId, licenseHolderName);
            // Validation runs before SaveLicense, so a failure raised here stops the method before
            // anything is stored.
            sesInfo.ValidateLicense(pimsLicense);
            sesInfo.DAL.Metadata.SaveLicense(pimsLicense);
            // The reply is built from GetPimsLicense() rather than from the downloaded pimsLicense
            // object, which gives it the same shape as the Licenses endpoint.
            var apiPimsLicense = new ApiPimsLicense(GetPimsLicense());
            return Request.CreateResponse(HttpStatusCode.OK, apiPimsLicense);
        }
    }
}
