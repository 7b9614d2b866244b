/*
 * Serves create, read, update and delete endpoints for user groups. Each action requires JWT
 * authentication and calls CheckUserIsAdmin before doing anything else. Each action then works
 * through a new GroupUsersDB built from the connection string, and writes pass Username,
 * AuditSource.ClientApi and the client IP address.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using Pims.Dal;
using Pims.Web.Authentication;
using Renraro.ClientAPI.Models.Users;
using Renraro.Model;
using Renraro.Model.AuditLog;

namespace Renraro.ClientAPI.Controllers
{
    /// <summary>
    /// CORS is set once on the class, so it covers every action below.
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class UserGroupsController : BaseController
    {
        [RenraroJwtAuthentication]
        [HttpGet]
        [Route("usergroups")]
        public List<ApiUserGroup> GetUserGroups([FromUri] bool includeInactive = false)
        {
            CheckUserIsAdmin();

            // With includeInactive true, the Active and Inactive flags are combined to return
            // both; the default false returns only active groups.
            return new GroupUsersDB(GetConnectionString())
                .GetAllGroups(includeInactive ? Pims.UserActivity.Active | Pims.UserActivity.Inactive : Pims.UserActivity.Active)
                .Select(x => new ApiUserGroup(x))
                .ToList();
        }

        [RenraroJwtAuthentication]
        [HttpGet]
        [Route("usergroups/{groupId}")]
        public ApiUserGroupExtended GetUserGroup([FromUri] string groupId)
        {
            CheckUserIsAdmin();

            // The group found for groupId is wrapped in its extended API form.
            return new ApiUserGroupExtended(new GroupUsersDB(GetConnectionString())
                .GetGroup(groupId));
        }

        [RenraroJwtAuthentication]
        [HttpPost]
        [Route("usergroups")]
        public ApiUserGroupExtended CreateNewUserGroup([FromBody] ApiUserGroupExtended userGroup)
        {
            CheckUserIsAdmin();
            string location = GetClientIpAddress();

            // Converts the body to the detail model and wraps whatever InsertUserGroup returns, so
            // the response shows the stored group.
            return new ApiUserGroupExtended(new GroupUsersDB(this.GetConnectionString()).InsertUserGroup(
                userGroup.ToDetailModel(),
                Username, AuditSource.ClientApi, location));
        }

        [RenraroJwtAuthentication]
        [HttpPatch]
        [Route("usergroups")]
        public ApiUserGroupExtended UpdateUserGroup([FromBody] ApiUserGroupExtended groupDetail)
        {
            CheckUserIsAdmin();
            string location = GetClientIpAddress();

            // PATCH sends the whole converted detail model to UpdateUserGroup and returns the
            // stored result.
            return new ApiUserGroupExtended(new GroupUsersDB(this.GetConnectionString()).UpdateUserGroup(
                groupDetail.ToDetailModel(),
                Username, AuditSource.ClientApi, location));
        }

        [RenraroJwtAuthentication]
        [HttpDelete]
        [Route("usergroups/{groupId}")]
        public HttpResponseMessage DeleteGroup([FromUri] string groupId)
        {
            CheckUserIsAdmin();
            string location = GetClientIpAddress();

            new GroupUsersDB(this.GetConnectionString()).DeleteGroup(
                groupId,
                Username, AuditSource.ClientApi, location);

            // Returns 200 with no body once the delete call completes without throwing.
            return Request.CreateResponse(HttpStatusCode.OK);
        }
    } 
}
