/*
 * Gives a session its data access objects. Each DAL property builds a new Db object from the same
 * connection string settings on every read. Two reads of a property therefore return two separate
 * objects, and a caller that needs one object across several calls must keep it.
 */
using Renraro.Data;

namespace Pims.Dal
{
    /// <summary>
    /// The data access of a session: one Db object per part
    /// </summary>
    public interface IDAL
    {
        /// <summary>
        /// Every member is read-only, and each read hands out a Db object bound to the session's
        /// connection string settings.
        /// </summary>
        AiValueGenerationTemplatesDb AiValueGenerationTemplates { get; }

        Binaries Binaries { get; }

        ConfigsDb Configs { get; }

        DashboardWidgetsDb DashboardWidgets { get; }

        /// <summary>
        /// The type is written with its full namespace because this file has no using for
        /// Pims.Dal.ImportMappings.
        /// </summary>
        Pims.Dal.ImportMappings.ImportMappingSetsDb ImportMappingSetsDb { get; }

        JobOperations JobOperations { get; }

        Jobs Jobs { get; }

        /// <summary>
        /// The object returned here is a MetadataDb, whose constructor passes keepConnection: true
        /// to Db, unlike the other parts.
        /// </summary>
        MetadataDb Metadata { get; }

        NotificationCommentsDb NotificationCommentsDb { get; }

        NotificationMentionsDb NotificationMentionsDb { get; }

        OrganizationsDb Organizations { get; }

        OrganizationUsersDb OrganizationUsers { get; }

        RemoteDataDb RemoteData { get; }

        SettingsDb SettingsDb { get; }

        SupplierPortalDb SupplierPortal { get; }

        TableDb Table { get; }

        UsersDB Users { get; }
    }

    /// <summary>
    /// DAL is internal, so code outside this assembly reaches it only through IDAL.
    /// </summary>
    internal class DAL : IDAL
    {
        /// <summary>
        /// The only state DAL holds; it is handed to every Db object it creates.
        /// </summary>
        private readonly IRenraroConnectionStringSettings connectionStringSettings;

        public DAL(IRenraroConnectionStringSettings connectionStringSettings)
        {
            this.connectionStringSettings = connectionStringSettings;
        }

        /// <summary>
        /// Every property below follows the same pattern: each read constructs a fresh object, and
        /// no instance is cached.
        /// </summary>
        public AiValueGenerationTemplatesDb AiValueGenerationTemplates => new AiValueGenerationTemplatesDb(connectionStringSettings);

        public Binaries Binaries => new Binaries(connectionStringSettings);

        public ConfigsDb Configs => new ConfigsDb(connectionStringSettings);

        public DashboardWidgetsDb DashboardWidgets => new DashboardWidgetsDb(connectionStringSettings);

        /// <summary>
        /// Built with the full type name for the same reason as in the interface.
        /// </summary>
        public Pims.Dal.ImportMappings.ImportMappingSetsDb ImportMappingSetsDb => new Pims.Dal.ImportMappings.ImportMappingSetsDb(connectionStringSettings);

        public JobOperations JobOperations => new JobOperations(connectionStringSettings);

        public Jobs Jobs => new Jobs(connectionStringSettings);

        /// <summary>
        /// Each read creates a new MetadataDb, so each read also gets its own kept connection.
        /// </summary>
        public MetadataDb Metadata => new MetadataDb(connectionStringSettings);

        public NotificationCommentsDb NotificationCommentsDb => new NotificationCommentsDb(connectionStringSettings);

        public NotificationMentionsDb NotificationMentionsDb => new NotificationMentionsDb(connectionStringSettings);

        public OrganizationsDb Organizations => new OrganizationsDb(connectionStringSettings);

        public OrganizationUsersDb OrganizationUsers => new OrganizationUsersDb(connectionStringSettings);

        public RemoteDataDb RemoteData => new RemoteDataDb(connectionStringSettings);

        public SettingsDb SettingsDb => new SettingsDb(connectionStringSettings);

        public SupplierPortalDb SupplierPortal => new SupplierPortalDb(connectionStringSettings);

        public TableDb Table => new TableDb(connectionStringSettings);

        public UsersDB Users => new UsersDB(connectionStringSettings);
    }
}
