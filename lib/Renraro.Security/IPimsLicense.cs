namespace Renraro.Security
{
    /// <summary>
    /// The verified PIMS licence
    /// </summary>
    public interface IPimsLicense
    {
        string ID { get; }

        string LicenseHolderName { get; }

        /// <summary>The installation the licence is issued to</summary>
        string SystemIdentity { get; }

        /// <summary>The signed licence as it is stored</summary>
        string LicenseText { get; }

        System.Guid? ContentStoreTenantId { get; }

        string ContentStoreTenantDomain { get; }

        int NumberOfContentStores { get; }

        bool UnlimitedContentStores { get; }

        bool ERPAddInForAX { get; }

        bool ERPAddInForD365BC { get; }

        bool ERPAddInForD365FO { get; }

        bool ERPAddInForSAP { get; }

        bool ERPAddInForSAPB1 { get; }
    }
}
