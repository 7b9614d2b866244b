using Pims.Dal;
using Renraro.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Renraro.Model;

namespace Renraro.Api
{
    /// <summary>
    /// What is read often from a Renraro database
    /// </summary>
    public interface ICache
    {
        CConfigs Configs { get; }

        CFeatures Features { get; }

        ItemStatistics ItemStatistics { get; }

        LanguageStatistics LanguageStatistics { get; }

        UserStatistics UserStatistics { get; }

        void MakeSureIsUpToDate(UpdateFlags flags);

        COrganizations Organizations { get; }

        IEnumerable<CRemote> Remotes { get; }

        CSettings Settings { get; }
    }

    /// <summary>
    /// The cache of one database, shared by the sessions on it
    /// </summary>
    public class Cache : ICache
    {
        /// <summary>
        /// One cache per connection string: settings objects with the same string share it.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Cache> instances = new ConcurrentDictionary<string, Cache>();

        private readonly IRenraroConnectionStringSettings connectionStringSettings;

        private readonly Db db;

        private CFeatures features;

        private CConfigs configs;

        private Cache(IRenraroConnectionStringSettings connectionStringSettings)
        {
            this.connectionStringSettings = connectionStringSettings;
            db = new Db(connectionStringSettings);
        }

        /// <summary>
        /// When two callers race, GetOrAdd may build a spare Cache. Only one is kept, and both
        /// callers get that one.
        /// </summary>
        public static ICache GetInstance(IRenraroConnectionStringSettings connectionStringSettings) =>
            instances.GetOrAdd(connectionStringSettings.ConnectionString, _ => new Cache(connectionStringSettings));

        /// <summary>
        /// The features, loaded once until the assembly (the PIM's data model) is marked as changed
        /// </summary>
        public CFeatures Features => features ?? (features = new CFeatures(db));

        /// <summary>
        /// The configuration trees, loaded once until they are marked as changed
        /// </summary>
        public CConfigs Configs => configs ?? (configs = new CConfigs(db, Features));

        /// <summary>
        /// Built on each read, so settings are not held in this cache.
        /// </summary>
        public CSettings Settings => new CSettings(new Pims.Dal.SettingsDb(connectionStringSettings));

        /// <summary>
        /// Marks the given parts as changed: they are loaded anew when next read
        /// </summary>
        public void MakeSureIsUpToDate(UpdateFlags flags)
        {
            // Assembly drops the features and, below, the configs too, because the configs are
            // built from the features.
            if (flags.HasFlag(UpdateFlags.Assembly))
            {
                features = null;
            }
            // Configs alone drops only the configs. Assembly, alone or with Configs, drops both
            // features and configs.
            if ((flags & (UpdateFlags.Configs | UpdateFlags.Assembly)) != 0)
            {
                configs = null;
            }
        }

        /// <summary>
        /// The statistics are counted anew on each read.
        /// </summary>
        public ItemStatistics ItemStatistics => new ItemStatistics
        {
            SkuCount = count("select count(*) from Items join Features on Features.ID = Items.BaseFeatureID where Features.Name = 'Product'"),
            SupplierItemsCount = count("select count(*) from Items where SupplierItemStatus <> 'INTERNAL'"),
        };

        public LanguageStatistics LanguageStatistics => new LanguageStatistics { ActiveLanguagesCount = count("select count(*) from Languages where IsActive = 1") };

        public UserStatistics UserStatistics => new UserStatistics
        {
            AdministratorCount = count("select count(*) from Users where Role = 'Admin'"),
            EditorCount = count("select count(*) from Users where Role = 'Editor'"),
            ReaderCount = count("select count(*) from Users where Role = 'Reader'"),
        };

        /// <summary>
        /// A new object on each read, and each Get queries the database.
        /// </summary>
        public COrganizations Organizations => new COrganizations(db);

        /// <summary>
        /// Convert copes with whatever numeric type the database returns for count(*).
        /// </summary>
        private int count(string sql) => Convert.ToInt32(db.Scalar(sql));

        /// <summary>
        /// Read from the database on each access; nothing is kept.
        /// </summary>
        public IEnumerable<CRemote> Remotes => db.Query("select * from Remotes order by Name", r => new CRemote
        {
            ID = Convert.ToInt32(r["ID"]),
            Name = (string)r["Name"],
            ConnectionID = Convert.ToInt32(r["ConnectionID"]),
            IsClusterQuery = Convert.ToBoolean(r["IsClusterQuery"]),
        });
    }

    /// <summary>
    /// The settings objects
    /// </summary>
    public class CSettings
    {
        private readonly Pims.Dal.SettingsDb settingsDb;

        internal CSettings(Pims.Dal.SettingsDb settingsDb)
        {
            this.settingsDb = settingsDb;
        }

        /// <summary>
        /// The stored settings, or null when none are stored
        /// </summary>
        public T Get<T>() => settingsDb.Get<T>();
    }

    /// <summary>
    /// The values are single bits, so Configs | Assembly (3) asks for both.
    /// </summary>
    [Flags]
    public enum UpdateFlags
    {
        Configs = 1,
        Assembly = 2,
    }

    /// <summary>
    /// A remote data source
    /// </summary>
    public class CRemote
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public int ConnectionID { get; set; }

        public bool IsClusterQuery { get; set; }
    }

    /// <summary>
    /// The organizations
    /// </summary>
    public class COrganizations
    {
        private readonly Db db;

        internal COrganizations(Db db)
        {
            this.db = db;
        }

        /// <summary>
        /// The organization, or null when there is no such organization
        /// </summary>
        public IOrganization Get(int organizationId) =>
            db.Query("select * from Organizations where ID = @p0", OrganizationsDb.Read, organizationId).FirstOrDefault();
    }
}
