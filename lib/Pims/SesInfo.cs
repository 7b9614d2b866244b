/*
 * Builds the session of one request and answers what it needs about the user, the licence and the
 * database. SesInfoFactory makes a SesInfo in one of three ways: from a signed-in identity's
 * claims, from an organization user name with no rights, or with no user at all. The DAL is
 * created once, in the constructor, over the same connection settings. Each read of License or
 * SystemIdentity opens and disposes its own MetadataDb, so the values are read afresh every time.
 * ValidateLicense loads the licence text with the embedded public key and then compares the
 * licence's installation with this one.
 */
using Pims.Dal;
using Renraro.Api;
using Renraro.Data;
using Renraro.Lib.Exceptions.Pims;
using Renraro.Lib.Security;
using Renraro.Model;
using Renraro.Security;
using System;
using System.Security.Claims;
using System.Security.Principal;

namespace Pims
{
    /// <summary>
    /// The session of one request: who works, on which database
    /// </summary>
    public interface ISesInfo
    {
        ApplicationPermission ApplicationPermission { get; }

        ICache Cache { get; }

        CommonUserInfo CommonUserInfo { get; }

        IDAL DAL { get; }

        IPimsLicense License { get; }

        string SystemIdentity { get; }

        void ValidateLicense(IPimsLicense license);
    }

    /// <summary>
    /// Makes the session of a request
    /// </summary>
    public static class SesInfoFactory
    {
        /// <summary>
        /// The session of a signed-in user: the roles and accesses come from the claims of the identity
        /// </summary>
        public static ISesInfo CreateSesInfo(IRenraroConnectionStringSettings connectionStringSettings, IIdentity identity, UserAccessType userAccessType)
        {
            // If the identity is not a ClaimsIdentity, claims is null, and the null-conditional
            // calls below make every access None and every role false.
            var claims = identity as ClaimsIdentity;
            // A missing claim or an unparsable value gives Access.None, and a claim value of
            // "Write" gives Access.Write.
            Access access(string name) => Enum.TryParse(claims?.FindFirst(name)?.Value, out Access value) ? value : Access.None;
            // Roles are matched against the identity's own RoleClaimType, and "== true" turns a
            // null result (no claims) into false.
            bool hasRole(string role) => claims?.HasClaim(claims.RoleClaimType, role) == true;
            // The user id falls back to the "name" claim when identity.Name is null. Passing
            // hasRole to UserRoles makes the ImportData role depend on a role claim with the value
            // "ImportData".
            return new SesInfo(connectionStringSettings, new CommonUserInfo(identity?.Name ?? claims?.FindFirst("name")?.Value,
                new UserInfo(hasRole("Admin"), access(nameof(UserInfo.CanManageOrganizationsAndOrganizationUsers)), new UserRoles(hasRole))))
            {
                // This nested initializer sets the property on the ApplicationPermission the
                // SesInfo already created, because the property has no setter.
                ApplicationPermission = { CanImportDataWithoutValidation = access(nameof(ApplicationPermission.CanImportDataWithoutValidation)) },
            };
        }

        /// <summary>
        /// The organization user is not an admin and has no roles. Both of its accesses stay at
        /// None, the default value of Access.
        /// </summary>
        public static ISesInfo CreateSesInfoForOrganizationUser(IRenraroConnectionStringSettings connectionStringSettings, string organizationUser) =>
            new SesInfo(connectionStringSettings, new CommonUserInfo(organizationUser, new UserInfo(false)));

        /// <summary>
        /// The user id is null, and the connection comes from the "Renraro" connection string of
        /// the configuration.
        /// </summary>
        public static ISesInfo CreateSesInfoNoAuth() => new SesInfo(new RenraroConnectionStringSettings(), new CommonUserInfo(null, new UserInfo(false)));
    }

    internal class SesInfo : ISesInfo
    {
        /// <summary>
        /// This RSA public key, in XML form, is the one load uses to check every licence.
        /// </summary>
        private const string LicensePublicKey = "<RSAKeyValue><Modulus>LICENSE_PUBLIC_KEY_MODULUS_PLACEHOLDER</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        private readonly IRenraroConnectionStringSettings connectionStringSettings;

        public SesInfo(IRenraroConnectionStringSettings connectionStringSettings, CommonUserInfo commonUserInfo)
        {
            this.connectionStringSettings = connectionStringSettings;
            CommonUserInfo = commonUserInfo;
            // The single DAL of the session, which shares the connection settings kept above.
            DAL = new DAL(connectionStringSettings);
        }

        /// <summary>
        /// The cache is looked up through GetInstance on every read instead of being stored in the
        /// session.
        /// </summary>
        public ICache Cache => Renraro.Api.Cache.GetInstance(connectionStringSettings);

        public ApplicationPermission ApplicationPermission { get; } = new ApplicationPermission();

        public CommonUserInfo CommonUserInfo { get; }

        public IDAL DAL { get; }

        public IPimsLicense License
        {
            get
            {
                // The licence text is stored in the metadata, and a new MetadataDb is opened for
                // each read.
                using (var metadataDb = new MetadataDb(connectionStringSettings))
                {
                    return load(metadataDb.GetMetadata().License);
                }
            }
        }

        public string SystemIdentity
        {
            get
            {
                using (var metadataDb = new MetadataDb(connectionStringSettings))
                {
                    return metadataDb.GetMetadata().SystemIdentity;
                }
            }
        }

        /// <summary>
        /// Verifies a licence's signature and that it is issued to this installation
        /// </summary>
        public void ValidateLicense(IPimsLicense license)
        {
            // The loaded certificate is discarded, and the call is made only for what loading the
            // text does, before the installation check.
            load(license.LicenseText);
            // SystemIdentity reads the metadata again at this point, and the comparison is an
            // exact, case-sensitive string match.
            if (license.SystemIdentity != SystemIdentity)
            {
                throw new PimsLicenseException("The licence is issued to another installation.");
            }
        }

        /// <summary>
        /// A new manager is built for each call. The certificate is cast to IPimsLicense, so a
        /// certificate of another type throws InvalidCastException.
        /// </summary>
        private static IPimsLicense load(string license)
        {
            var licenseManager = new PimsLicenseManager(LicensePublicKey);
            licenseManager.Load(license);
            return (IPimsLicense)licenseManager.Certificate;
        }
    }
}
