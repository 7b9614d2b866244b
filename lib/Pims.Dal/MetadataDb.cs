using Renraro.Data;

namespace Pims.Dal
{
    /// <summary>
    /// The metadata of the PIM installation
    /// </summary>
    public interface IMetadata
    {
        string License { get; }
    }

    public class MetadataDb : Db
    {
        public MetadataDb(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings, keepConnection: true)
        {
        }

        public IMetadata GetMetadata() => Query("select License from Metadata", r => new Metadata { License = r["License"] as string })[0];

        private class Metadata : IMetadata
        {
            public string License { get; set; }
        }
    }
}
