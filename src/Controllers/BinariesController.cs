/*
 * Exposes authenticated POST endpoints that store binary data: create a binary under a new Guid,
 * overwrite an existing one, copy binaries to new ids, and upload an import file for an item's
 * feature. Create and update read the first posted file from the current HttpContext and pass it
 * through UploadFileToRenraro, which saves it as published data through a fresh session's DAL;
 * addFile only supplies the new Guid first. Copying calls the DAL once per id, while import
 * uploads go wholly through UploadBinaryService.
 */
using Newtonsoft.Json.Linq;
using NSwag.Annotations;
using Renraro.Api;
using Renraro.Api.Exceptions;
using Renraro.Lib.Exceptions;
using Renraro.Localization;
using Renraro.Model;
using Renraro.Model.Binaries;
using Pims;
using Pims.Api;
using Pims.Dal;
using Pims.Web.Authentication;
using Pims.Web.Binaries;
using Pims.Web.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using IO = System.IO;

namespace Renraro.ClientAPI.Controllers
{
    public class BinariesController : BaseController
    {
        
        /// <summary>
        /// Stores the first uploaded file under a newly generated id and returns that id. The same
        /// id also goes into a Location header.
        /// </summary>
        [HttpPost]
        [RenraroJwtAuthentication(RenraroJwtType.User)]
        [Route("binaries/{binaryDataType}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Guid))]
        [SwaggerResponse(HttpStatusCode.UnsupportedMediaType, typeof(string))]
        public Guid CreateBinary(BinaryDataType binaryDataType)
        {
            // Rejects non-multipart bodies before Files is touched, so clients get a 415 status
            // instead of a server error.
            if (!Request.Content.IsMimeMultipartContent())
            {
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }

            var postedFile = HttpContext.Current.Request.Files[0];

            Guid id = this.addFile(postedFile.FileName, postedFile.InputStream, binaryDataType);
            
            // Web API specifies we need to set the Location header for 201, though we return 200 for some reason.
            HttpContext.Current.Response.Headers["Access-Control-Expose-Headers"] = "Location"; // Due to CORS rules though, we need to also do this, else execution fails. See: http://www.w3.org/TR/cors/#forbidden-response-header-name
            // The id is formatted with "N", 32 hex digits without hyphens, so a request to
            // ".../binaries/X" yields ".../binaries/X/" followed by those digits.
            HttpContext.Current.Response.Headers["Location"] =  this.Request.RequestUri.ToString() + "/" + id.ToString("N"); 

            return id;
        }

        /// <summary>
        /// Copies each listed binary to a fresh Guid and returns only the new ids of copies that
        /// succeeded.
        /// </summary>
        [HttpPost]
        [RenraroJwtAuthentication(RenraroJwtType.User)]
        [Route("binaries/copyBinaries")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ICollection<Guid>))]
        [SwaggerResponse(HttpStatusCode.UnsupportedMediaType, typeof(string))]
        public async Task<HttpResponseMessage> CopyBinaries([FromUri] String[] ids, string language)
        {
            ArgumentValidation.ThrowIfNullOrWhitespace(language, nameof(language));
            // Culture is set before validation so the error message below comes out in the
            // requested language.
            InitializeCulture(language);

            if (ids == null || ids.Length == 0)
            {
                throw new ArgumentException(LOC.TEXT(LOC.ID.CONTROLLERS1_VALUE_MAY_NOT_BE_NULL_OR_EMPTY, nameof(ids)));
            }

            var copiedIds = new ArrayList();
            var sesInfo = CreateSesInfo();

            foreach (var id in ids)
            {
                Guid newBinaryId = Guid.NewGuid();
                // Guid.Parse throws FormatException on any malformed id. That aborts the whole
                // request even after earlier copies were made.
                bool success = await sesInfo.DAL.Binaries.CopyBinaryToAsync(Guid.Parse(id), newBinaryId, null);

                // A failed copy is skipped, not reported. For example, three ids with one failure
                // return a list of two new Guids with no link back to their sources.
                if (success)
                {
                    copiedIds.Add(newBinaryId);
                }
            }

            return Request.CreateResponse(HttpStatusCode.OK, copiedIds);
        }


        /// <summary>
        /// Overwrites the data of an existing binary id with the first posted file. It checks the
        /// body the same way as CreateBinary.
        /// </summary>
        [HttpPost]
        [RenraroJwtAuthentication(RenraroJwtType.User)]
        [Route("binaries/{id:Guid}/{binaryDataType}")]
        [SwaggerResponse(HttpStatusCode.UnsupportedMediaType, typeof(string))]
        public HttpResponseMessage UpdateExistingBinary(Guid id, BinaryDataType binaryDataType)
        {
            if (!Request.Content.IsMimeMultipartContent())
            {
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }

            var postedFile = HttpContext.Current.Request.Files[0];

            this.UploadFileToRenraro(id, postedFile.FileName, postedFile.InputStream, binaryDataType);
            
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        
        /// <summary>
        /// Validates the route and query values, then hands the whole request to
        /// UploadBinaryService. The placeholder it returns is sent back as parsed JSON.
        /// </summary>
        [HttpPost]
        [Route("binaries/{baseFeatureIdOrName}/{itemId:int}/{featureIdOrName}")]
        [RenraroJwtAuthentication(RenraroJwtType.User)]
        [OpenApiBodyParameter("multipart/form-data")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(JObject))]
        public async Task<HttpResponseMessage> UploadImportFileAsync(
            int itemId,
            string baseFeatureIdOrName,
            string featureIdOrName,
            [FromUri] string language = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            ArgumentValidation.ThrowIfLargerThan(language?.Length, LanguageParameterMaxLength, nameof(language), "The specified language is invalid.");
            // Only positive item ids are accepted, so zero and negative values fail here.
            ArgumentValidation.ThrowIfLessThanOrEqual(itemId, 0, nameof(itemId));
            ArgumentValidation.ThrowIfNullOrWhitespace(baseFeatureIdOrName, nameof(baseFeatureIdOrName));
            ArgumentValidation.ThrowIfNullOrWhitespace(featureIdOrName, nameof(featureIdOrName));

            var placeholderId = await UploadBinaryService.UploadBinaryFromRequestAsync(CreateSesInfo(), Request, itemId, baseFeatureIdOrName, featureIdOrName, language, cancellationToken);

            //The frontend expects a JObject
            var jObject = JObject.Parse(placeholderId.GetJson(SecurityHandling.Ignore, null));
            return Request.CreateResponse(HttpStatusCode.OK, jObject);
        }

        /// <summary>
        /// Saves the stream as the published variant, building metadata from the file name. For
        /// example, "report.pdf" becomes extension "pdf", because the leading dot is trimmed.
        /// </summary>
        private void UploadFileToRenraro(Guid id, string filePath, IO.Stream fileStream, BinaryDataType binaryDataType)
        {
            var info = new BinaryInfo(filePath, true)
            {
                FileExtension = IO.Path.GetExtension(filePath).TrimStart('.'),
                ModifiedDate = DateTime.Now
            };

            var status = CreateSesInfo().DAL.Binaries.SaveBinaryData(id, BinaryVariantState.Published, fileStream, binaryDataType, info);

            // The save reports failure through its status rather than throwing, so the error text
            // is rethrown here to fail the request.
            if (status.CurrentState == ProgressUpdateState.Error)
            {
                throw new Exception(status.Error);
            }
        }

        /// <summary>
        /// Generates the id before saving, so the binary is stored directly under the Guid that
        /// CreateBinary returns.
        /// </summary>
        private Guid addFile(string filePath, IO.Stream fileStream, BinaryDataType binaryDataType)
        {
            Guid id = Guid.NewGuid();
            this.UploadFileToRenraro(id, filePath, fileStream, binaryDataType);

            return id;
        }

    }
}
