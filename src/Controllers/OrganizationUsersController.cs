/*
 * Serves HTTP endpoints that list, read, create, update and delete organization users, and that
 * queue welcome or password-reset emails for them. Most endpoints start with
 * checkUserRoleAndGetSesInfo, which builds a session and throws UserRoleException unless the
 * caller has Write access to managing organizations and their users. The PUT endpoint uses
 * CheckUserIsAdmin instead, and the PATCH endpoint uses CheckUserIsSelf. Writes go through a new
 * OrganizationUsersDb built from the connection string, and each one passes the caller's Username,
 * AuditSource.ClientApi and the client IP address. Email endpoints first update the user record
 * through PrepareOrganizationUserForEmail and then persist a job that sends the mail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using NSwag.Annotations;
using Pims;
using Pims.Dal;
using Pims.Dal.JobsHelper;
using Pims.Dal.Security;
using Pims.Web.Authentication;
using Renraro.ClientAPI.Models;
using Renraro.ClientAPI.Models.OrganizationUsers;
using Renraro.Jobs;
using Renraro.Model;
using Renraro.Model.AuditLog;
using Renraro.Model.SesInfoBuilder;
using Renraro.Web.Handlers; 
namespace Renraro.ClientAPI.Controllers
{
    // this thing is needed because we get:
    //   {
    //     "organizationId": 5,
    //     "roles": [],
    //     "status": 20
    //   }
    //    from UI  :((((
    [SkipModelStateValidation]
    public class OrganizationUsersController : BaseController
    {
#region Organization Users
        /// <summary>
        /// Lists organization users filtered to ActivityState.Active, each wrapped as
        /// ApiOrganizationUser.
        /// </summary>
        [HttpGet]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication(apiAccess: RenraroJwtType.BusinessPortal)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<ApiOrganizationUser>))]
        [Route("organizations/users")]
        public HttpResponseMessage GetOrganizationUsers()
        {
            // The role check runs before any query, so a caller without Write access gets the
            // exception and no data is read.
            ISesInfo sesInfo = checkUserRoleAndGetSesInfo();

            var result = sesInfo.DAL.OrganizationUsers
                 .GetAllOrganizationUsers(ActivityState.Active)
                 .Select(ou => new ApiOrganizationUser(ou))
                 .ToList();

            return Request.CreateResponse(HttpStatusCode.OK, result);
        }


        /// <summary>
        /// Returns the list directly instead of an HttpResponseMessage. Unlike
        /// GetOrganizationUsers, no ActivityState filter is passed here.
        /// </summary>
        [HttpGet]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication(apiAccess: RenraroJwtType.BusinessPortal)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<ApiOrganizationUser>))]
        [Route("organizations/{id}/users")]
        public List<ApiOrganizationUser> GetOrganizationUsersForOrganization(int id)
        {
            ISesInfo sesInfo = checkUserRoleAndGetSesInfo();

            var result = sesInfo.DAL.OrganizationUsers
                .GetOrganizationUsersForOrganization(id)
                .Select(ou => new ApiOrganizationUser(ou)).
                ToList();

            return result;
        }


        [HttpGet]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication(apiAccess: RenraroJwtType.BusinessPortal)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiOrganizationUser))]
        [Route("organizations/users/{id}")]
        public HttpResponseMessage GetOrganizationUser(int id)
        {
            ISesInfo sesInfo = checkUserRoleAndGetSesInfo();
            // Reads the extended form of the user, which is then wrapped as ApiOrganizationUser
            // for the response.
            OrganizationUserExtended result = sesInfo.DAL.OrganizationUsers.GetOrganizationExtendedUserById(id);

            return Request.CreateResponse(HttpStatusCode.OK, new ApiOrganizationUser(result));
        }


        [HttpPatch]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication(apiAccess: RenraroJwtType.BusinessPortal)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiOrganizationUser))]
        [Route("organizations/users")]
        public HttpResponseMessage PatchOrganizationUser([FromBody] ApiOrganizationUserPartial apiPartialOrganizationUser)
        {
            // Skips the manage-organizations role check; the body's Id must equal the caller's own
            // OrganizationUserId, so users can only patch themselves.
            CheckUserIsSelf(apiPartialOrganizationUser.Id);
            string location = GetClientIpAddress();

            // Convert the API model to a domain model
            OrganizationUser orgUser = apiPartialOrganizationUser.ToModel();

            // Persist updates
            var orgUsersDb = new OrganizationUsersDb(this.GetConnectionString());
            // The response is built from the object PatchOrganizationUser returns, not from the
            // partial input.
            OrganizationUser updatedOrgUser = orgUsersDb.PatchOrganizationUser(orgUser, Username, AuditSource.ClientApi, location);

            // Send the updated organization user to the client
            return Request.CreateResponse(HttpStatusCode.OK, new ApiOrganizationUser(updatedOrgUser));
        }



        [HttpPut]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication(apiAccess: RenraroJwtType.BusinessPortal)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiOrganizationUser))]
        [Route("organizations/users")]
        public HttpResponseMessage UpdateOrganizationUser([FromBody] ApiOrganizationUser apiPartialOrganizationUser)
        {
            // Full replacement requires admin rather than the manage-organizations role;
            // UpdateKind.All is passed to the update.
            CheckUserIsAdmin();
            string location = GetClientIpAddress();

            // Convert the API model to a domain model
            OrganizationUser orgUser = apiPartialOrganizationUser.ToModel();

            // Persist updates
            var orgUsersDb = new OrganizationUsersDb(this.GetConnectionString());
            OrganizationUser updatedOrgUser = orgUsersDb.UpdateOrganizationUser(orgUser, UpdateKind.All, Username, AuditSource.ClientApi, location);

            // Send the updated organization user to the client
            return Request.CreateResponse(HttpStatusCode.OK, new ApiOrganizationUser(updatedOrgUser));
        }


        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication(apiAccess: RenraroJwtType.BusinessPortal)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ApiOrganizationUser))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(string))]
        [Route("organizations/users")]
        public HttpResponseMessage InsertOrganizationUser([FromUri] bool sendWelcomeMail, [FromBody] ApiOrganizationUser apiOrganizationUser)
        {
            ISesInfo sesInfo = checkUserRoleAndGetSesInfo();
            string location = GetClientIpAddress();
            // The organization-local user id is mandatory, because UserId is derived from it
            // below.
            if (string.IsNullOrEmpty(apiOrganizationUser.OrgUserId))
                throw new Exception("Organization User Id must be set");

            // Get organization and compose userId
            IOrganization organization = getOrganization(sesInfo, apiOrganizationUser.OrganizationId);
            // Any UserId, activation token, expiry, roles or status sent by the client is
            // overwritten here. A new user therefore always starts as PendingActivation with the
            // default portal roles, and UserId is composed from the organization's abbreviation
            // plus OrgUserId.
            apiOrganizationUser.UserId = Util.ConstructOrganizationUserId(organization.Abbreviation, apiOrganizationUser.OrgUserId);
            apiOrganizationUser.ActivationGuid = default;
            apiOrganizationUser.ActivationGuidExpiry = default;
            apiOrganizationUser.Roles = PortalRoleHelper.GetDefaultUserRoles();
            apiOrganizationUser.Status = OrganizationUserStatus.PendingActivation;

            // Convert to DAL model
            OrganizationUser organizationUser = apiOrganizationUser.ToModel();

            // Validates and inserts the user, then writes the generated id back into
            // organizationUser. The later email step and the response both see that id.
            insertOrganizationUser(organizationUser, Username, AuditSource.ClientApi, location);

            // The email is queued only after the insert succeeds, so the job always refers to a
            // stored user.
            if (sendWelcomeMail)
            {
                // Send welcome email if requested
                prepareOrganizationUserAndSendEmail(sesInfo, organizationUser, MailTemplateKind.Welcome, AuditSource.ClientApi, location);
            }

            return Request.CreateResponse(HttpStatusCode.OK, new ApiOrganizationUser(organizationUser));
        }

        [HttpDelete]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication(apiAccess: RenraroJwtType.BusinessPortal)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(void))]
        [Route("organizations/users/{id}")]
        public HttpResponseMessage DeleteOrganizationUser(int id)
        {
            ISesInfo sesInfo = checkUserRoleAndGetSesInfo();
            string location = GetClientIpAddress();
            OrganizationUsersDb db = new OrganizationUsersDb(GetConnectionString());
            db.DeleteOrganizationUserById(id, Username, AuditSource.ClientApi, location);

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// Although this is a GET, it changes the user record and persists an email job.
        /// </summary>
        [HttpGet]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication(apiAccess: RenraroJwtType.BusinessPortal)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(void))]
        [Route("organizations/users/{id:int}/sendwelcomeemail")]
        public HttpResponseMessage SendWelcomeEmail(int id)
        {
            ISesInfo sesInfo = checkUserRoleAndGetSesInfo();
            string location = GetClientIpAddress();
            // The user is loaded by id before preparing, because
            // prepareOrganizationUserAndSendEmail needs the domain object.
            OrganizationUser organizationUser = sesInfo.DAL.OrganizationUsers.GetOrganizationUserById(id);
            prepareOrganizationUserAndSendEmail(sesInfo, organizationUser, MailTemplateKind.Welcome,
                AuditSource.ClientApi, location);

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// Same flow as SendWelcomeEmail, but uses MailTemplateKind.ResetPassword.
        /// </summary>
        [HttpGet]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [RenraroJwtAuthentication(apiAccess: RenraroJwtType.BusinessPortal)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(void))]
        [Route("organizations/users/{id:int}/sendresetpasswordmail")]
        public HttpResponseMessage SendResetPasswordEmail(int id)
        {
            ISesInfo sesInfo = checkUserRoleAndGetSesInfo();
            string location = GetClientIpAddress();
            OrganizationUser organizationUser = sesInfo.DAL.OrganizationUsers.GetOrganizationUserById(id);
            prepareOrganizationUserAndSendEmail(sesInfo, organizationUser, MailTemplateKind.ResetPassword,
                AuditSource.ClientApi, location);

            return Request.CreateResponse(HttpStatusCode.OK);
        }
#endregion Organization Users

#region Private Methods
        /// <summary>
        /// Rejects a null organization id with a plain Exception before querying organizations by
        /// id.
        /// </summary>
        private static IOrganization getOrganization(ISesInfo sesInfo, int? organizationId)
        {
            if (!organizationId.HasValue)
                throw new Exception("Organization Id not supplied");
            return sesInfo.DAL.Organizations.GetOrganizationById(organizationId.Value);
        }

        /// <summary>
        /// Mutates the passed object: after a successful insert, SetId stores the new database id
        /// on result.
        /// </summary>
        private void insertOrganizationUser(OrganizationUser result, string performedByUserId, AuditSource source, string location)
        {
            var orgUsersDb = new OrganizationUsersDb(this.GetConnectionString());

            // Validate
            orgUsersDb.ValidateBeforeSave(result);

            // Save to database
            int id = orgUsersDb.InsertOrganizationUser(result, performedByUserId, source, location);

            result.SetId(id);
        }


        /// <summary>
        /// Order matters: the user record is prepared before the job is created and persisted. The
        /// performer recorded in both steps is sesInfo.CommonUserInfo.UserId, whereas the
        /// endpoints' direct writes record Username.
        /// </summary>
        private static void prepareOrganizationUserAndSendEmail(ISesInfo sesInfo, OrganizationUser organizationUser, MailTemplateKind mailTemplateKind,
            AuditSource source, string location)
        {
            // Update user in database with reset/activate token and set status to pending action (if welcome mail)
            sesInfo.DAL.OrganizationUsers.PrepareOrganizationUserForEmail(organizationUser, mailTemplateKind, sesInfo.CommonUserInfo.UserId,
                source, location);

            // Send welcome/activate mail by creating job
            var job = JobFactory.CreateSendOrganizationUserEmailJob(sesInfo.CommonUserInfo.UserId, mailTemplateKind, organizationUser);
            // The job and its job operation are persisted through the session's Jobs and
            // JobOperations DAL objects.
            JobsDALClientHelper.CreateAndPersistJobAndJobOperation(job, sesInfo.DAL.Jobs, sesInfo.DAL.JobOperations, sesInfo.CommonUserInfo.UserId, sesInfo);
        }

        /// <summary>
        /// Shared entry gate for most endpoints: it creates the session and then enforces the
        /// manage-organizations permission.
        /// </summary>
        private ISesInfo checkUserRoleAndGetSesInfo()
        {
            var sesInfo = base.CreateSesInfo();

            checkCanManageOrganizationsAndOrganizationUsersRole(sesInfo);

            return sesInfo;
        }

        private static void checkCanManageOrganizationsAndOrganizationUsersRole(ISesInfo sesInfo)
        {
            var sessionSettings = new SessionUserSettings(sesInfo);

            // Any access level other than Write throws, including read-only access. The message
            // includes the level the caller actually had.
            if (sessionSettings.CanManageOrganizationsAndOrganizationUsers != Pims.Access.Write)
                throw new UserRoleException($"User does not have access to managing organizations and their users (Access to role was '{sessionSettings.CanManageOrganizationsAndOrganizationUsers}')");
        }

        /// <summary>
        /// Compares the requested id with the caller's OrganizationUserId taken from the base
        /// controller; any mismatch throws UserRoleException.
        /// </summary>
        protected void CheckUserIsSelf(int userId)
        {
            if (OrganizationUserId != userId)
                throw new UserRoleException("User is not authorized for this operation");
        }
#endregion Private Methods
    }
}
