using Renraro.Data;

namespace Pims.Dal
{
    /// <summary>
    /// The data access of a session: one Db object per part
    /// </summary>
    public interface IDAL
    {
        RemoteDataDb RemoteData { get; }
    }

    internal class DAL : IDAL
    {
        private readonly IRenraroConnectionStringSettings connectionStringSettings;

        public DAL(IRenraroConnectionStringSettings connectionStringSettings)
        {
            this.connectionStringSettings = connectionStringSettings;
        }

        public RemoteDataDb RemoteData => new RemoteDataDb(connectionStringSettings);
    }
}
