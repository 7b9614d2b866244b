using NSwag.Annotations;
using Renraro.Model;
using Renraro.Web.Handlers;
using Pims;
using Pims.Web.Authentication;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using Renraro.ClientAPI.Models.Remotes;
using static Renraro.Localization.LOC;
using Renraro.Lib.Exceptions;

namespace Renraro.ClientAPI.Controllers
{
    /// <summary>
    /// This Controller contains methods that are responsable for the remotes
    /// </summary>
    [SkipModelStateValidation]
    [EnableCors (origins: "*", headers:"*", methods:"*")]
    public class RemotesController: BaseController
    {
        /// <summary>
        /// Returns a list of remotes
        /// </summary>
        [RenraroJwtAuthentication]
        [HttpGet]
        [Route("remotes/listSelection")]
        public List<ApiRemoteSelectionInt> GetRemotesListSelections()
        {
            CheckUserIsAdmin();

            return CreateSesInfo().Cache.Remotes.Select(cRemote => new ApiRemoteSelectionInt(
                cRemote.Name,
                cRemote.ID,
                cRemote.ConnectionID,
                cRemote.IsClusterQuery)).ToList();
        }

        /// <summary>
        /// GetDataField
        /// </summary>
        /// <param name="id">The remote id</param>
        /// <param name="language">The locale to use for the configuration - 'EN', 'NLD', 'NL', 'NL-NL','NL-BE','DE', 'FR', 'FR-CA', FR-BE', 'SON' etc</param>
        /// <returns>
        /// List of fields to select when having a remote
        /// </returns>
        [RenraroJwtAuthentication]
        [HttpGet]
        [Route("remotes/{id}/dataFields")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<string>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string))]
        public HttpResponseMessage GetDataField(int id, [FromUri] string language)
        {
            this.InitializeCulture(language);
            CheckUserIsAdmin();

            var remoteData = CreateSesInfo().DAL.RemoteData.GetRemoteColumns(id);
            if (remoteData == null)
            {
                throw new NotFoundException(TEXT(90,id));
            }

            var output = remoteData.AsEnumerable().Select(row => row.Field<string>("ColumnName"));
            return Request.CreateResponse(HttpStatusCode.OK, output);
        }
    }
}
