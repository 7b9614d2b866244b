namespace Renraro.Security
{
    /// <summary>
    /// The verified PIMS licence
    /// </summary>
    public interface IPimsLicense
    {
        bool ERPAddInForAX { get; }

        bool ERPAddInForD365BC { get; }

        bool ERPAddInForD365FO { get; }

        bool ERPAddInForSAP { get; }

        bool ERPAddInForSAPB1 { get; }
    }
}
