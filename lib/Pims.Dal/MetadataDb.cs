/*
 * Reads and writes the installation's Metadata row, which holds the licence text and the system
 * identity.
 */
using Renraro.Data;
using Renraro.Security;

namespace Pims.Dal
{
    /// <summary>
    /// The metadata of the PIM installation
    /// </summary>
    public interface IMetadata
    {
        /// <summary>
        /// May be null, because it is read with as string.
        /// </summary>
        string License { get; }

        /// <summary>The identity of this installation, which a licence is issued to</summary>
        string SystemIdentity { get; }
    }

    public class MetadataDb : Db
    {
        /// <summary>
        /// Passes keepConnection: true to Db, unlike the other Db classes in this library.
        /// </summary>
        public MetadataDb(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings, keepConnection: true)
        {
        }

        /// <summary>
        /// Takes the first row; an empty table throws. SystemIdentity is cast directly, so its
        /// column must hold text.
        /// </summary>
        public IMetadata GetMetadata() =>
            Query("select License, SystemIdentity from Metadata", r => new Metadata { License = r["License"] as string, SystemIdentity = (string)r["SystemIdentity"] })[0];

        /// <summary>
        /// The statement has no where clause, so it updates every row in Metadata.
        /// </summary>
        public void SaveLicense(IPimsLicense license) => Execute("update Metadata set License = @p0", license.LicenseText);

        /// <summary>
        /// Private, so callers see only the read-only IMetadata.
        /// </summary>
        private class Metadata : IMetadata
        {
            public string License { get; set; }

            public string SystemIdentity { get; set; }
        }
    }
}
