using Renraro.Data;

namespace Pims.Dal
{
    /// <summary>
    /// The data access of a session: one Db object per part
    /// </summary>
    public interface IDAL
    {
        ConfigsDb Configs { get; }

        NotificationCommentsDb NotificationCommentsDb { get; }

        NotificationMentionsDb NotificationMentionsDb { get; }

        RemoteDataDb RemoteData { get; }

        TableDb Table { get; }

        UsersDB Users { get; }
    }

    internal class DAL : IDAL
    {
        private readonly IRenraroConnectionStringSettings connectionStringSettings;

        public DAL(IRenraroConnectionStringSettings connectionStringSettings)
        {
            this.connectionStringSettings = connectionStringSettings;
        }

        public ConfigsDb Configs => new ConfigsDb(connectionStringSettings);

        public NotificationCommentsDb NotificationCommentsDb => new NotificationCommentsDb(connectionStringSettings);

        public NotificationMentionsDb NotificationMentionsDb => new NotificationMentionsDb(connectionStringSettings);

        public RemoteDataDb RemoteData => new RemoteDataDb(connectionStringSettings);

        public TableDb Table => new TableDb(connectionStringSettings);

        public UsersDB Users => new UsersDB(connectionStringSettings);
    }
}
