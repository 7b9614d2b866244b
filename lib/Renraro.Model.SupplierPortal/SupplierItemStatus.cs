namespace Renraro.Model.SupplierPortal
{
    /// <summary>
    /// Where an item stands between the PIM and the supplier portal
    /// </summary>
    public enum SupplierItemStatus
    {
        INTERNAL,
    }
}
