/*
 * Exposes create, read, update and delete operations on organizations through
 * sesInfo.DAL.Organizations. Every action first calls checkUserRoleAndGetSesInfo, which demands
 * Full access to organization management, so no DAL call happens before that check. The read
 * routes authenticate with the ExchangeServiceAccount JWT type, while insert, update and delete
 * use the HttpHeaderCookieTicket type. Insert and update convert the body with ToModel, validate
 * it against the session license and the cached organizations, write it, and then re-read the
 * stored record by id to build the reply.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using NSwag.Annotations;
using Pims;
using Pims.Dal;
using Pims.Web.Authentication;
using Renraro.ClientAPI.Models;
using Renraro.ClientAPI.Models.Organizations;
using Renraro.Lib.Exceptions;
using Renraro.Model;
using Renraro.Web.Handlers;

namespace Renraro.ClientAPI.Controllers
{
    [SkipModelStateValidation]
    public class OrganizationsController : BaseController
    {
        /// <summary>
        /// Gets all organizations in PIM, regardless of whether they are active or not.
        /// Use the <see cref="GetOrganizations"/> if you want to filter out certain organizations based on whether they are active or not
        /// </summary>
        /// <returns>List of ApiOrganization</returns>
        [HttpGet]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication(RenraroJwtType.ExchangeServiceAccount)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<ApiOrganization>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string))]
        [Route(ApiRestPaths.GET_ALL_ORGANIZATIONS)]
        public HttpResponseMessage GetAllOrganizations()
        {
            var sesInfo = checkUserRoleAndGetSesInfo();
            // ActivityState.All passes every organization through, active or deactivated. Each
            // organization is then mapped to ApiOrganization and collected into a list.
            var result = sesInfo.DAL.Organizations.GetOrganizations(ActivityState.All)
                .Select(o => new ApiOrganization(o))
                .ToList();

            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// Gets all organizations based on provided activity state. By defult will only get active organizations if <paramref name="activityState"/> is not specified.
        /// </summary>
        /// <param name="activityState">The state of the organization: Active, Deactivated or All</param>
        /// <returns>List of ApiOrganization</returns>
        [HttpGet]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication(RenraroJwtType.ExchangeServiceAccount)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<ApiOrganization>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string))]
        [Route(ApiRestPaths.GET_ORGANIZATIONS)]
        public HttpResponseMessage GetOrganizations([FromUri] ActivityState activityState = ActivityState.Active)
        {
            // When the query string omits activityState, the default Active applies. For example,
            // a plain request returns only active organizations, while activityState=All gives the
            // same result as GetAllOrganizations.
            var sesInfo = checkUserRoleAndGetSesInfo();
            var result = sesInfo.DAL.Organizations.GetOrganizations(activityState)
                .Select(o => new ApiOrganization(o))
                .ToList();

            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [HttpGet]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication(RenraroJwtType.ExchangeServiceAccount)]
        [Route(ApiRestPaths.GET_ORGANIZATION_BY_ID)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiOrganization))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string))]
        public HttpResponseMessage GetOrganizationById(int id)
        {
            var sesInfo = checkUserRoleAndGetSesInfo();
            var organization = sesInfo.DAL.Organizations.GetOrganizationById(id);

            // A missing id raises NotFoundException instead of returning 200 with an empty body.
            if (organization == null)
            {
                throw new NotFoundException($"Organization with id {id} was not found");
            }

            var result = new ApiOrganization(organization);
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication(RenraroJwtType.HttpHeaderCookieTicket)]
        [Route(ApiRestPaths.INSERT_ORGANIZATION)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiOrganization))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string))]
        public HttpResponseMessage InsertOrganization([FromBody] ApiOrganization apiOrganization)
        {
            var sesInfo = checkUserRoleAndGetSesInfo();
            // The model is checked against the session license and the cached organization list
            // before any write, so a failure raised by ValidateBeforeSave leaves nothing inserted.
            var organization = apiOrganization.ToModel();
            sesInfo.DAL.Organizations.ValidateBeforeSave(organization, sesInfo.License, sesInfo.Cache.Organizations);

            var newOrganizationId = sesInfo.DAL.Organizations.InsertOrganization(organization);
            // The reply is built by re-reading the record through the id returned by
            // InsertOrganization, so it carries the stored organization, including its new id.
            var newOrganization = sesInfo.DAL.Organizations.GetOrganizationById(newOrganizationId);

            return Request.CreateResponse(HttpStatusCode.OK, new ApiOrganization(newOrganization));
        }

        [HttpPut]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication(RenraroJwtType.HttpHeaderCookieTicket)]
        [Route(ApiRestPaths.UPDATE_ORGANIZATION)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiOrganization))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string))]
        public HttpResponseMessage UpdateOrganization([FromBody] ApiOrganization apiOrganization)
        {
            var sesInfo = checkUserRoleAndGetSesInfo();
            var organization = apiOrganization.ToModel();
            // Update goes through the same pre-save validation as insert, with the same license
            // and cached organizations.
            sesInfo.DAL.Organizations.ValidateBeforeSave(organization, sesInfo.License, sesInfo.Cache.Organizations);

            sesInfo.DAL.Organizations.UpdateOrganization(organization);
            // Id is nullable, so the body must carry one. If it has no value, .Value throws
            // InvalidOperationException at this point.
            var updatedOrganization = sesInfo.DAL.Organizations.GetOrganizationById(organization.Id.Value);

            return Request.CreateResponse(HttpStatusCode.OK, new ApiOrganization(updatedOrganization));
        }

        [HttpDelete]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication(RenraroJwtType.HttpHeaderCookieTicket)]
        [Route(ApiRestPaths.DELETE_ORGANIZATION)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiOrganization))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string))]
        public HttpResponseMessage DeleteOrganization(int id)
        {
            var sesInfo = checkUserRoleAndGetSesInfo();
            // After the DAL delete, the reply is a 200 with no body.
            sesInfo.DAL.Organizations.DeleteOrganizationById(id);

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// Builds the session and wraps it in SessionUserSettings, then requires
        /// CanManageOrganizationsAndOrganizationUsers to be exactly Access.Full. Any other level
        /// throws UserRoleException, whose message names the level actually found. Each action
        /// calls this first and uses the returned session for all of its DAL work.
        /// </summary>
        private ISesInfo checkUserRoleAndGetSesInfo()
        {
            var sesInfo = CreateSesInfo();
            var sessionUserSettings = new SessionUserSettings(sesInfo);
            if (sessionUserSettings.CanManageOrganizationsAndOrganizationUsers != Access.Full)
            {
                throw new UserRoleException($"User does not have access to managing organizations and their users ({nameof(Access)} to role was '{sessionUserSettings.CanManageOrganizationsAndOrganizationUsers}')");
            }

            return sesInfo;
        }
    }
}
