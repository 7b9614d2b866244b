namespace Renraro.Authentication
{
    /// <summary>
    /// Values of the audience claim of a Renraro token
    /// </summary>
    public enum RenraroAudienceClaimTypeValues
    {
        RenraroSupplierAPI,
    }
}
