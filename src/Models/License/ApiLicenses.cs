/*
 * Read-only views of a PIM licence for the client. ApiPimsPublicLicense holds the holder name and
 * tenant domain. ApiPimsLicense adds the identity, the ERP add-in flags and the content store
 * terms. The remaining classes carry a licence key to download and the current counts of SKUs,
 * supplier items, active languages and active users by role.
 */
using Renraro.Security;
using System;

namespace Renraro.ClientAPI.Models.License
{
    /// <summary>
    /// The terms of the PIM licence
    /// </summary>
    public class ApiPimsLicense : ApiPimsPublicLicense
    {
        /// <summary>
        /// The base constructor runs first, so the public fields and the full terms come from the
        /// same licence object.
        /// </summary>
        public ApiPimsLicense(IPimsLicense license) : base(license)
        {
            Id = license.ID;
            SystemIdentity = license.SystemIdentity;
            ERPAddInForAX = license.ERPAddInForAX;
            ERPAddInForD365BC = license.ERPAddInForD365BC;
            ERPAddInForD365FO = license.ERPAddInForD365FO;
            ERPAddInForSAP = license.ERPAddInForSAP;
            ERPAddInForSAPB1 = license.ERPAddInForSAPB1;
            ContentStoreTenantId = license.ContentStoreTenantId;
            NumberOfContentStores = license.NumberOfContentStores;
            UnlimitedContentStores = license.UnlimitedContentStores;
        }

        public string Id { get; }

        public string SystemIdentity { get; }

        public bool ERPAddInForAX { get; }

        public bool ERPAddInForD365BC { get; }

        public bool ERPAddInForD365FO { get; }

        public bool ERPAddInForSAP { get; }

        public bool ERPAddInForSAPB1 { get; }

        public Guid? ContentStoreTenantId { get; }

        public int NumberOfContentStores { get; }

        public bool UnlimitedContentStores { get; }
    }

    /// <summary>
    /// What the supplier portal may know of the PIM licence
    /// </summary>
    public class ApiPimsPublicLicense
    {
        /// <summary>
        /// Only these two fields are copied, so nothing else of the licence reaches this view.
        /// </summary>
        public ApiPimsPublicLicense(IPimsLicense license)
        {
            LicenseHolderName = license.LicenseHolderName;
            ContentStoreTenantDomain = license.ContentStoreTenantDomain;
        }

        public string LicenseHolderName { get; }

        public string ContentStoreTenantDomain { get; }
    }

    /// <summary>
    /// The licence to download from the licence service
    /// </summary>
    public class ApiPimsLicenseKey
    {
        public string Id { get; set; }

        public string LicenseHolderName { get; set; }
    }

    /// <summary>
    /// Current counts only, with no limits. The three parts are classes, so any part that is not
    /// set stays null.
    /// </summary>
    public class ApiLicenseRestictionsStatus
    {
        public ApiLicenseRestictionsItemsStatus Items { get; set; }

        public ApiLicenseRestictionsLanguagesStatus Languages { get; set; }

        public ApiLicenseRestictionsUserStatus Users { get; set; }
    }

    public class ApiLicenseRestictionsItemsStatus
    {
        public int CurrentSkuCount { get; set; }

        public int CurrentSupplierItemsCount { get; set; }
    }

    public class ApiLicenseRestictionsLanguagesStatus
    {
        public int ActiveLanguagesCount { get; set; }
    }

    /// <summary>
    /// One count for each role, each counting only active users.
    /// </summary>
    public class ApiLicenseRestictionsUserStatus
    {
        public int ActiveAdministratorsCount { get; set; }

        public int ActiveEditorsCount { get; set; }

        public int ActiveReadersCount { get; set; }
    }
}
