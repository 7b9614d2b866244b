using Renraro.Data;
using System.Collections.Concurrent;

namespace Renraro.Api
{
    /// <summary>
    /// What is read often from a Renraro database
    /// </summary>
    public interface ICache
    {
    }

    /// <summary>
    /// The cache of one database, shared by the sessions on it
    /// </summary>
    public class Cache : ICache
    {
        private static readonly ConcurrentDictionary<string, Cache> instances = new ConcurrentDictionary<string, Cache>();

        private readonly Db db;

        private Cache(IRenraroConnectionStringSettings connectionStringSettings)
        {
            db = new Db(connectionStringSettings);
        }

        public static ICache GetInstance(IRenraroConnectionStringSettings connectionStringSettings) =>
            instances.GetOrAdd(connectionStringSettings.ConnectionString, _ => new Cache(connectionStringSettings));
    }
}
