using NSwag.Annotations;
using Renraro.Api;
using Renraro.Authentication;
using Renraro.ClientAPI.Models;
using Renraro.Data;
using Renraro.Lib.Exceptions;
using Renraro.Lib.Logging;
using Renraro.Lib.Security;
using Renraro.Model;
using Renraro.Security;
using Pims;
using Pims.Api.Queries;
using Pims.Dal;
using Pims.Web.AuditLogging;
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Web.Http;
using Pims.Web.Diagnostics;

namespace Renraro.ClientAPI.Controllers
{
    /// <summary>
    /// Base controller with the helpers shared by the API controllers
    /// </summary>
    public class BaseController : ApiController
    {
        /// <summary>
        /// Longest language argument InitializeCulture accepts. Five-character tags such as "NL-BE"
        /// fit, while an eight-character value is rejected before any culture lookup.
        /// </summary>
        protected const int LanguageParameterMaxLength = 7;

        private const string LicensePublicKey = "<RSAKeyValue><Modulus>LICENSE_PUBLIC_KEY_MODULUS_PLACEHOLDER</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        protected readonly IRenraroConnectionStringSettings RenraroConnectionString;


        private SessionUserSettings sessionUserSettings;

        /// <summary>
        /// Constructor
        /// </summary>
        public BaseController() : this(new RenraroConnectionStringSettings())
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public BaseController(IRenraroConnectionStringSettings connectionStringSettings)
        {
            connectionStringSettings.ThrowIfNull(nameof(connectionStringSettings));

            this.RenraroConnectionString = connectionStringSettings;
        }

        /// <summary>
        /// This method takes one parameter for initialization
        /// </summary>
        /// <param name="language">The locale to use for the configuration - 'EN', 'NLD', 'NL', 'NL-NL','NL-BE','DE', 'FR', 'FR-CA', FR-BE', 'SON' etc</param>
        protected void InitializeCulture(string language)
        {
            language.ThrowIfNullOrWhitespace(nameof(language));
            // The length limit applies to the raw argument, because validation runs before the
            // three-letter codes are mapped to shorter names.
            ArgumentValidation.ThrowIfLargerThan(language?.Length, LanguageParameterMaxLength, nameof(language), "The specified language is invalid.");

            // Only "NLD" and "DAN" are rewritten. Every other value goes to CultureInfo unchanged.
            language = getCorrectCultureLanguage(language);
			
            CultureInfo culture;
            try
            {
                // An unknown culture name makes the CultureInfo constructor throw. The catch below
                // turns that into en-US, so the request goes on instead of failing.
                culture = new CultureInfo(language);
            }
            catch
            {
                // If the culture specified in the parameter is unknown, fall back to en-US.
                culture = new CultureInfo("en-US");
            }
            // Only the UI culture is changed. CurrentCulture, which drives number and date
            // formatting on this thread, keeps its previous value.
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        private static string getCorrectCultureLanguage(string language)
        {
            // The match ignores case, so "nld", "Nld" and "NLD" all become "nl". Unmatched values
            // are returned with their original casing.
            switch (language.ToUpperInvariant())
            {
                case "NLD":
                    language = "nl";
                    break;
                case "DAN":
                    language = "da";
                    break;
            }
            return language;
        }

        /// <summary>
        /// Username property
        /// </summary>
        protected string Username
        {
            get
            {
                // Throws rather than returning null or empty, so callers never receive a missing
                // name.
                if (User == null)
                {
                    throw new Exception("IPrincipal user undefined!");
                }
                if (String.IsNullOrEmpty(User.Identity.Name))
                {
                    throw new Exception("Username undefined!");
                }
                return User.Identity.Name;
            }
        }


        /// <summary>
        /// OrganizationUserId property
        /// </summary>
        protected int? OrganizationUserId
        {
            get
            {
                var claimsIdentity = User.Identity as ClaimsIdentity;
                var organizationUserIdClaim = claimsIdentity.FindFirst("organizationUserId");
                // Null when the claim is absent or not an integer. For example, "42" gives 42 and
                // "abc" gives null.
                if (!int.TryParse(organizationUserIdClaim?.Value, out int organizationUserId)) return null;
                return organizationUserId;
            }
        }
        
        /// <summary>
        /// OrganizationUsername property
        /// </summary>
        protected string OrganizationUsername
        {
            get
            {
                var claimsIdentity = User.Identity as ClaimsIdentity;
                var organizationUserClaim = claimsIdentity.FindFirst("organizationUser");
                // Empty string, not null, when the claim is missing. CreateSesInfo tests this with
                // IsNullOrEmpty to choose how the session is built.
                return organizationUserClaim?.Value ?? String.Empty;
            }
        }

        /// <summary>
        /// Checks if the current audience claim contains supplier API audience, indicating that the user is trying to access the API resources through the supplier portal.
        /// </summary>
        protected bool IsSupplierPortalAudience
        {
            get
            {
                var claimsIdentity = User.Identity as ClaimsIdentity;
                var audClaims = claimsIdentity.FindAll("aud");
                // One matching "aud" claim among several is enough. It may equal either the
                // literal audience or the enum member's name, compared case-insensitively under
                // the current culture.
                return audClaims.FirstOrDefault(claim => claim.Value.Equals("Renraro.Client.API.Supplier", System.StringComparison.CurrentCultureIgnoreCase) || claim.Value.Equals(RenraroAudienceClaimTypeValues.RenraroSupplierAPI.ToString(), StringComparison.CurrentCultureIgnoreCase)) != null;
            }
        }

        /// <summary>
        /// Switches the given query to use the supplier portal scope if the audience claim contains supplier API.
        /// </summary>
        /// <param name="pQuery">The query to modify</param>
        protected void SwitchQueryToSupplierPortalScopeIfSupplierAudience(PXmlQuery pQuery)
        {
            // Only Choice queries are switched. Other query forms are left untouched.
            if (IsSupplierPortalAudience && pQuery.QueryForm == QueryForm.Choice)
            {
                // Sets the supplier portal flag and clears the ordinary collection target flag.
                // After this, the two are never both set, and all other select option bits keep
                // their values.
                pQuery.Select.SelectOptions |= SelectOption.UseSupplierPortalCollectionTargets;
                pQuery.Select.SelectOptions &= ~SelectOption.UseCollectionTargets;
            }
        }

        /// <summary>
        /// GetConnectionString
        /// </summary>
        protected IRenraroConnectionStringSettings GetConnectionString()
        {
            return this.RenraroConnectionString;
        }

        protected bool IsUserAdmin()
        {
            return this.User.IsInRole("Admin");
        }

        protected void CheckUserIsAdmin()
        {
            if (!IsUserAdmin())
            {
                // Throws instead of returning false, so an endpoint that calls this cannot
                // continue for a non-admin.
                throw new UserRoleException("User is not administrator and does not have access to this operation");
            }
        }

        /// <summary>
        /// Cache property
        /// </summary>
        [OpenApiIgnore]
        protected Renraro.Api.ICache Cache => Renraro.Api.Cache.GetInstance(this.RenraroConnectionString);

        /// <summary>
        /// CreateSesInfo
        /// </summary>
        [OpenApiIgnore]
        public ISesInfo CreateSesInfo()
        {
            // An organization user claim takes precedence. When it is present, the session is
            // built from that name alone and the identity is not used.
            if (!string.IsNullOrEmpty(OrganizationUsername))
            {
                return SesInfoFactory.CreateSesInfoForOrganizationUser(
                    RenraroConnectionString,
                    OrganizationUsername);
            }

            // Without an organization user, the session is built from the principal's identity
            // with Logged access.
            return SesInfoFactory.CreateSesInfo(this.RenraroConnectionString, User?.Identity, UserAccessType.Logged);
        }

        /// <summary>
        /// CreateSesInfo, for a user with the role Manage AI integration
        /// </summary>
        protected ISesInfo CreateSesInfoAndCheckManageAiIntegrationRole()
        {
            var sesInfo = CreateSesInfo();
            // The session is created before the role is checked, and the check throws instead of
            // returning a flag.
            if (!sesInfo.CommonUserInfo.UserInfo.Roles.ManageAiIntegration.HasRole)
            {
                throw new UserRoleMissingRequiredRoleForException(Localization.LOC.ID._56_Requires_Role_ManageAiIntegration);
            }
            return sesInfo;
        }

        /// <summary>
        /// Get target version of IPimsLicense instead of this.PortalServices.PimsLicense to allow mocking
        /// </summary>
        /// <returns></returns>
        protected IPimsLicense GetPimsLicense()
        {
            // The metadata connection is disposed on return. The license certificate is read from
            // the manager before that happens.
            using (MetadataDb metadataDb = new MetadataDb(this.RenraroConnectionString))
            {
                IMetadata metadata = metadataDb.GetMetadata();
                var licenseManager = new PimsLicenseManager(LicensePublicKey);
                licenseManager.Load(metadata.License);
                // The "as" cast gives null instead of throwing when the certificate is not an
                // IPimsLicense.
                return licenseManager.Certificate as IPimsLicense;
            }
        }

        /// <summary>
        /// sessionUserSettings property
        /// </summary>
        [OpenApiIgnore]
        public SessionUserSettings SessionUserSettings
        {
            get
            {
                // Created on first read and reused for the rest of this controller instance, so
                // CreateSesInfo runs once here.
                if (this.sessionUserSettings == null)
                {
                    ISesInfo sesInfo = this.CreateSesInfo();
                    this.sessionUserSettings = new SessionUserSettings(sesInfo);
                }
                return this.sessionUserSettings;
            }
        }
        
        /// <summary>
        /// Check if user user has a license for an ERP Add-On in in order to test import config in ERP
        /// </summary>
        /// <param name="sesInfo"></param>
        /// <returns></returns>
        [OpenApiIgnore]
        protected bool IsMissingNeededLicenseForERP(ISesInfo sesInfo) => !sesInfo.License.ERPAddInForAX 
            && !sesInfo.License.ERPAddInForD365BC 
            && !sesInfo.License.ERPAddInForD365FO 
            && !sesInfo.License.ERPAddInForSAP 
            && !sesInfo.License.ERPAddInForSAPB1;

        /// <summary>
        /// Get the IP address of the client that called the API
        /// </summary>
        /// <returns></returns>
        protected string GetClientIpAddress()
        {
            return AuditHelper.GetClientIpAddress(this.Request);
        }
    }
}
