/*
 * API shapes for content stores, their images and tenant branding. ApiContentStoreBase is built
 * from a content store record and derives its address from the subdomain and the tenant domain.
 * ApiContentStore turns a request back into a record bound to the given tenant.
 */
using Renraro.ContentStore;
using System;

namespace Renraro.ClientAPI.Models.ContentStores
{
    /// <summary>
    /// A content store with its address
    /// </summary>
    public class ApiContentStoreBase
    {
        public ApiContentStoreBase()
        {
        }

        public ApiContentStoreBase(ContentStoreDto contentStore, string tenantDomain, ContentStoreApiConnection connection)
        {
            ContentStoreId = contentStore.Id;
            Name = contentStore.Name;
            Subdomain = contentStore.Subdomain;
            Url = $"https://{contentStore.Subdomain}.{tenantDomain}";
            PimEndpoint = contentStore.PimEndpoint;
        }

        public Guid? ContentStoreId { get; set; }

        public string Name { get; set; }

        public string Subdomain { get; set; }

        public string Url { get; set; }

        public string PimEndpoint { get; set; }
    }

    public class ApiContentStore : ApiContentStoreBase
    {
        /// <summary>
        /// Url is not sent back; the record keeps only the id, tenant, name, subdomain and PIM
        /// endpoint, and a null ContentStoreId is passed through as null.
        /// </summary>
        public ContentStoreDto ToContentStoreModel(Guid tenantId, string tenantDomain, ContentStoreApiConnection connection) => new ContentStoreDto
        {
            Id = ContentStoreId,
            TenantId = tenantId,
            Name = Name,
            Subdomain = Subdomain,
            PimEndpoint = PimEndpoint,
        };
    }

    public class ApiContentStoreImage
    {
        public string Base64image { get; set; }

        public string FileName { get; set; }

        public string ContentType { get; set; }
    }

    public class ApiContentStoreTenantSettings
    {
        public ApiContentStoreTenantSettings()
        {
        }

        public ApiContentStoreTenantSettings(TenantSettingsDto settings)
        {
            DisplayName = settings.DisplayName;
            PrimaryColor = settings.PrimaryColor;
        }

        public string DisplayName { get; set; }

        public string PrimaryColor { get; set; }

        /// <summary>
        /// Only the display name and primary colour are mapped, in either direction.
        /// </summary>
        public TenantSettingsDto ToModel() => new TenantSettingsDto { DisplayName = DisplayName, PrimaryColor = PrimaryColor };
    }
}
