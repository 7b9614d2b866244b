/*
 * Runs SQL against the Renraro database through the configured ADO.NET provider. With
 * keepConnection, one connection opened in the constructor serves every call until Dispose. Query,
 * Execute and Scalar all go through run, which picks the kept connection or a fresh one, and
 * through command, which binds the arguments by position. Opening a connection checks the Data
 * Source file under a process-wide lock. When that file was missing, it creates the folder and
 * runs the embedded Schema.sql on the new connection.
 */
using Renraro.Model.AuditLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;

namespace Renraro.Data
{
    /// <summary>
    /// Plain SQL on the Renraro database, a connection per call; parameters are named @p0, @p1, ...
    /// The database is created from the shipped schema when its file does not exist.
    /// </summary>
    public class Db : IDisposable
    {
        /// <summary>
        /// The lock is static so that two Db instances in one process cannot both see the file as
        /// missing and both run the schema.
        /// </summary>
        private static readonly object createLock = new object();

        protected readonly IRenraroConnectionStringSettings Settings;

        private readonly DbConnection keptConnection;

        /// <param name="keepConnection">keep one connection open until Dispose instead of one per call</param>
        public Db(IRenraroConnectionStringSettings connectionStringSettings, bool keepConnection = false)
        {
            Settings = connectionStringSettings;
            // Because the connection opens here, the database file and schema may be created
            // during construction.
            keptConnection = keepConnection ? open() : null;
        }

        public void Dispose() => keptConnection?.Dispose();

        public List<T> Query<T>(string sql, Func<IDataRecord, T> read, params object[] args) => run(connection =>
        {
            var result = new List<T>();
            using (var dbCommand = command(connection, sql, args))
            using (var reader = dbCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(read(reader));
                }
            }
            return result;
        });

        public int Execute(string sql, params object[] args) => run(connection =>
        {
            using (var dbCommand = command(connection, sql, args))
            {
                return dbCommand.ExecuteNonQuery();
            }
        });

        public object Scalar(string sql, params object[] args) => run(connection =>
        {
            using (var dbCommand = command(connection, sql, args))
            {
                var value = dbCommand.ExecuteScalar();
                // SQL NULL becomes null. When there is no row, ExecuteScalar itself returns null.
                return value is DBNull ? null : value;
            }
        });

        /// <summary>
        /// Runs an insert and answers the id of the new row
        /// </summary>
        public int Insert(string sql, params object[] args) => Convert.ToInt32(Scalar(sql + "; select last_insert_rowid()", args));

        protected void Audit(string performedByUserId, AuditSource source, string location, string action)
        {
            // The time is stored in UTC, and the source is stored as the enum member's name.
            Execute("insert into AuditLog (Time, UserId, Source, Location, Action) values (@p0, @p1, @p2, @p3, @p4)",
                DateTime.UtcNow, performedByUserId, source.ToString(), location, action);
        }

        private T run<T>(Func<DbConnection, T> action)
        {
            // The kept connection is reused and not disposed per call, so it belongs to this Db
            // until Dispose.
            if (keptConnection != null)
            {
                return action(keptConnection);
            }
            using (var connection = open())
            {
                return action(connection);
            }
        }

        private DbConnection open()
        {
            var connection = DbProviderFactories.GetFactory(Settings.ProviderName).CreateConnection();
            connection.ConnectionString = Settings.ConnectionString;
            // The Data Source value is taken as the file path. A connection string without it
            // throws here, before the lock is taken.
            var file = new DbConnectionStringBuilder { ConnectionString = Settings.ConnectionString }["Data Source"].ToString();
            lock (createLock)
            {
                // The check is made before Open, so isNew reflects the state of the file before
                // this connection touched it.
                var isNew = !File.Exists(file);
                if (isNew)
                {
                    // A relative path is resolved against the current directory first, and
                    // CreateDirectory does nothing when the folder already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                }
                connection.Open();
                if (isNew)
                {
                    // The whole script runs as a single command on the connection just opened.
                    using (var schema = new StreamReader(typeof(Db).Assembly.GetManifestResourceStream("Schema.sql")))
                    using (var schemaCommand = command(connection, schema.ReadToEnd()))
                    {
                        schemaCommand.ExecuteNonQuery();
                    }
                }
            }
            return connection;
        }

        private static DbCommand command(DbConnection connection, string sql, params object[] args)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
            {
                var parameter = command.CreateParameter();
                // Arguments bind by position: Execute("update T set A = @p0 where ID = @p1", "x",
                // 5) binds "x" to @p0 and 5 to @p1.
                parameter.ParameterName = "@p" + i;
                // A null argument becomes DBNull.Value, which is how ADO.NET passes SQL NULL.
                parameter.Value = args[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
