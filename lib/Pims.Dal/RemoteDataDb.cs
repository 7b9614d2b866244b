using Renraro.Data;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Pims.Dal
{
    /// <summary>
    /// The data of the remote sources, read through each remote's own connection
    /// </summary>
    public class RemoteDataDb : Db
    {
        public RemoteDataDb(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        /// <summary>
        /// The columns of the remote's source as a schema table (a ColumnName column and the others of its form); null when there is no such remote
        /// </summary>
        public DataTable GetRemoteColumns(int remoteId)
        {
            var remote = Query("select Remotes.Source, RemoteConnections.ConnectionString, RemoteConnections.ProviderName from Remotes join RemoteConnections on RemoteConnections.ID = Remotes.ConnectionID where Remotes.ID = @p0",
                r => new { Source = (string)r["Source"], ConnectionString = (string)r["ConnectionString"], ProviderName = (string)r["ProviderName"] }, remoteId).FirstOrDefault();
            if (remote == null)
            {
                return null;
            }
            using (var connection = DbProviderFactories.GetFactory(remote.ProviderName).CreateConnection())
            {
                connection.ConnectionString = remote.ConnectionString;
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = $"select * from ({remote.Source})";
                    using (var reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                    {
                        return reader.GetSchemaTable();
                    }
                }
            }
        }
    }
}
