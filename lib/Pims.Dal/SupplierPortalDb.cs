using Renraro.Api;
using Renraro.Data;
using Renraro.Model;
using System.Linq;

namespace Pims.Dal
{
    /// <summary>
    /// The general settings of the supplier portal
    /// </summary>
    public class SupplierPortalDb : Db
    {
        public SupplierPortalDb(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        /// <summary>
        /// The settings; when there are none yet, they are made with no portal address
        /// </summary>
        public ISupplierPortalGeneralSettings GetOrCreate(CFeatures features)
        {
            var settings = Query("select * from SupplierPortalSettings", r => new SupplierPortalGeneralSettings { PortalUrl = r["PortalUrl"] as string }).FirstOrDefault();
            if (settings == null)
            {
                settings = new SupplierPortalGeneralSettings();
                Execute("insert into SupplierPortalSettings default values");
            }
            return settings;
        }

        private class SupplierPortalGeneralSettings : ISupplierPortalGeneralSettings
        {
            public string PortalUrl { get; set; }

            public string TryGetPortalUrl() => string.IsNullOrWhiteSpace(PortalUrl) ? null : PortalUrl;
        }
    }
}
