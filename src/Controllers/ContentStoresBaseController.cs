/*
 * Base controller that gives content store actions their API clients and a tenant check. Both
 * client factories build a fresh connection from the ContentStoreConnectionString app setting on
 * every call and wrap the client in an already completed task. TenantId reads the licence again
 * each time it is used, and throwIfContentStoreLicenseIsInvalid rejects a missing or empty tenant
 * id.
 */
using Pims.Web.Authentication;
using Renraro.ContentStore;
using Renraro.Lib.Exceptions;
using System;
using System.Configuration;
using System.Threading.Tasks;

namespace Renraro.ClientAPI.Controllers
{
    /// <summary>
    /// Base of the controllers of the content stores: the clients of the content store service (appSetting
    /// ContentStoreConnectionString) and the licence's content store tenant
    /// </summary>
    [RenraroJwtAuthentication]
    public abstract class ContentStoresBaseController : BaseController
    {
        protected Guid? TenantId => GetPimsLicense().ContentStoreTenantId;

        protected ContentStoreCredentials getContentStoreCredentials() =>
            new ContentStoreCredentials(ConfigurationManager.AppSettings["ContentStoreConnectionString"]);

        protected Task<ContentStoreApi> createContentStoresApiClient() => Task.FromResult(new ContentStoreApi(connection()));

        protected Task<TenantSettingsApi> createTenantSettingsApiClient() => Task.FromResult(new TenantSettingsApi(connection()));

        protected void throwIfContentStoreLicenseIsInvalid()
        {
            var tenantId = TenantId;
            // An empty Guid counts as not configured, the same as null.
            if (tenantId == null || tenantId == Guid.Empty)
            {
                throw new ContentStoreLicenseException("Invalid Content Store license - Tenant is not configured.");
            }
        }

        private ContentStoreApiConnection connection()
        {
            var credentials = getContentStoreCredentials();
            // A missing or whitespace-only setting fails here with a configuration error before
            // any client is made, and the check runs again for every client created.
            if (string.IsNullOrWhiteSpace(credentials.ConnectionString))
            {
                throw new ConfigurationErrorsException("Content Store connection is not correctly configured");
            }
            return new ContentStoreApiConnection(credentials.ConnectionString);
        }
    }

    public class ContentStoreCredentials
    {
        public ContentStoreCredentials(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; }
    }
}
