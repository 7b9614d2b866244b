/*
 * Lets a caller who holds only an activation GUID, with no login, look up the matching
 * organization user and then activate the account or reset its password. Both POST routes funnel
 * into activateAndChangePassword. It opens an unauthenticated session, loads the supplier portal
 * settings and the user by GUID, and checks the new password pair and the link expiry. It then
 * hashes the password, applies it to the user, saves the user with audit details and returns the
 * portal URL in an ActivateResponse.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using NSwag.Annotations;
using Pims;
using Pims.Web.Authentication;
using Renraro.ClientAPI.Models;
using Renraro.ClientAPI.Models.OrganizationUsers;
using Renraro.Model;
using Renraro.Model.AuditLog;
using Renraro.PasswordUtil;
using Renraro.Web.Handlers;

namespace Renraro.ClientAPI.Controllers
{
  [SkipModelStateValidation]
  public class OrganizationUserManagementController : BaseController
  {
    [HttpGet]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    [Route(ApiRestPaths.GET_USER_BY_ACTIVATION_GUID)]
    [SwaggerResponse(HttpStatusCode.OK, typeof(ApiOrganizationUser))]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ApiException))]
    [SwaggerResponse(HttpStatusCode.NotAcceptable, typeof(ApiException))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ApiException))]
    public HttpResponseMessage GetUserByActivationGuid([FromUri] Guid activationId)
    {
      // The session is created without authentication, so the GUID in the URI is the only thing
      // that selects the user.
      var sesInfo = SesInfoFactory.CreateSesInfoNoAuth();
      var organizationUser = getOrganizationUser(activationId, sesInfo);

      return Request.CreateResponse(HttpStatusCode.OK, new ApiOrganizationUser(organizationUser));
    }

    [HttpPost]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    [Route(ApiRestPaths.ACTIVATE_USER)]
    [SwaggerResponse(HttpStatusCode.OK, typeof(ActivateResponse))]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ApiException))]
    [SwaggerResponse(HttpStatusCode.NotAcceptable, typeof(ApiException))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ApiException))]
    public HttpResponseMessage ActivateUser(Guid activationId, [FromBody] ApiNewPassword apiNewPassword)
    {
      return activateAndChangePassword(ActivationKind.Activation, activationId, apiNewPassword);
    }

    [HttpPost]
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    [Route(ApiRestPaths.RESET_PASSWORD)]
    [SwaggerResponse(HttpStatusCode.OK, typeof(ActivateResponse))]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ApiException))]
    [SwaggerResponse(HttpStatusCode.NotAcceptable, typeof(ApiException))]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ApiException))]
    public HttpResponseMessage ResetPassword(Guid activationId, [FromBody] ApiNewPassword apiNewPassword)
    {
      return activateAndChangePassword(ActivationKind.ResetPassword, activationId, apiNewPassword);
    }

    private HttpResponseMessage activateAndChangePassword(ActivationKind kind, Guid activationId, ApiNewPassword apiNewPassword)
    {
      var sesInfo = SesInfoFactory.CreateSesInfoNoAuth();
      // The portal settings are loaded up front but used only at the end, to build the portal URL
      // in the reply.
      var supplierPortal = getSupplierPortal(sesInfo);
      var organizationUser = getOrganizationUser(activationId, sesInfo);

      // These checks run before hashing and saving, so a password pair that fails validation or an
      // expired link stops the method before the user is modified or stored.
      validateNewPasswordAndLinkExpiry(organizationUser, apiNewPassword);

      // Only the hash reaches ActivateUser. The plain new password is not passed on by this
      // method.
      var hashedPassword = PasswordHasher.Instance.HashPassword(apiNewPassword.NewPassword);
      organizationUser.ActivateUser(hashedPassword);

      // The update is saved with the session's user id, the ClientApi audit source and the
      // caller's IP address.
      sesInfo.DAL.OrganizationUsers.UpdateOrganizationUser(organizationUser, UpdateKind.ActivateUser, sesInfo.CommonUserInfo.UserId, AuditSource.ClientApi, GetClientIpAddress());

      var activateSuccessfulResponse = getActivateSuccessfulResponse(supplierPortal);
      return Request.CreateResponse(HttpStatusCode.OK, activateSuccessfulResponse);
    }

    #region Private Methods

    private static ISupplierPortalGeneralSettings getSupplierPortal(ISesInfo sesInfo)
    {
      return sesInfo.DAL.SupplierPortal.GetOrCreate(sesInfo.Cache.Features);
    }

    private static OrganizationUser getOrganizationUser(Guid activationGuid, ISesInfo sesInfo)
    {
      return sesInfo.DAL.OrganizationUsers.GetOrganizationUserByActivationGuid(activationGuid);
    }

    private static void validateNewPasswordAndLinkExpiry(OrganizationUser organizationUser, ApiNewPassword apiNewPassword)
    {
      PasswordValidator.Instance.ValidatePassword(apiNewPassword.NewPassword, apiNewPassword.NewPasswordRetyped);
      ActivationExpiryUtil.CheckIfActivationLinkIsStillActive(organizationUser);
    }

    private static ActivateResponse getActivateSuccessfulResponse(ISupplierPortalGeneralSettings supplierPortal)
    {
      // PortalUrl carries whatever TryGetPortalUrl returns for these settings.
      return new ActivateResponse(supplierPortal.TryGetPortalUrl());
    }

    #endregion Private Methods

    /// <summary>
    /// ActivateUser passes Activation and ResetPassword passes ResetPassword into
    /// activateAndChangePassword.
    /// </summary>
    private enum ActivationKind
    {
      Activation,
      ResetPassword
    }
  }

  /// <summary>
  /// This is the success body for both POST routes. Its public readonly field is set once in the
  /// constructor and serialized as the response.
  /// </summary>
  public class ActivateResponse
  {
    public readonly string PortalUrl;

    public ActivateResponse(string portalUrl)
    {
      PortalUrl = portalUrl;
    }
  }
}
