namespace Renraro.Api
{
    /// <summary>
    /// The numbers of items that the licence restricts: the SKUs (items of the Product base feature) and the items of suppliers
    /// </summary>
    public class ItemStatistics
    {
        public int SkuCount { get; set; }

        public int SupplierItemsCount { get; set; }
    }

    public class LanguageStatistics
    {
        public int ActiveLanguagesCount { get; set; }
    }

    /// <summary>
    /// The numbers of users by their role
    /// </summary>
    public class UserStatistics
    {
        public int AdministratorCount { get; set; }

        public int EditorCount { get; set; }

        public int ReaderCount { get; set; }
    }
}
