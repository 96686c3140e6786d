/*
 * Opens PostgreSQL connections from the configured connection string. Its one-shot helpers open a
 * connection, run one command and close it. The constructor runs the embedded schema script once
 * for each connection string in the process, guarded by a static set and a lock; later factories
 * for the same string skip it. SqlExtensions binds values to @p0, @p1 and so on in order and maps
 * each row through a function the caller gives.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using Npgsql;
using DataException = ProjectBase.Data.EntityFramework.DataException;

namespace UserManagement.Data
{
    /// <summary>
    /// Opens connections to the PostgreSQL database named by the connection string
    /// "Authentication" of the program's configuration file. The first use of a database creates
    /// its missing tables from Schema.sql.
    /// </summary>
    public class UnitOfWorkFactory
    {
        public const string ConnectionStringName = "Authentication";

        /// <summary>
        /// Shared by all instances; holds the normalized connection strings whose schema script has
        /// run.
        /// </summary>
        private static readonly HashSet<string> PreparedDatabases = new HashSet<string>();
        private readonly string _connectionString;

        /// <exception cref="DataException">The database cannot be reached.</exception>
        public UnitOfWorkFactory()
        {
            var setting = ConfigurationManager.ConnectionStrings[ConnectionStringName];
            if (setting == null)
            {
                throw new ConfigurationErrorsException("The connection string '" + ConnectionStringName + "' is missing.");
            }
            // The data managers commit their own transactions and never join an ambient one.
            _connectionString = new NpgsqlConnectionStringBuilder(setting.ConnectionString) { Enlist = false }.ConnectionString;

            // The lock keeps concurrent constructors from running the script twice. The string is
            // added only after the script succeeds, so after a failure the next factory tries
            // again.
            lock (PreparedDatabases)
            {
                if (!PreparedDatabases.Contains(_connectionString))
                {
                    using (var connection = Open())
                    using (var schema = new StreamReader(typeof(UnitOfWorkFactory).Assembly.GetManifestResourceStream("UserManagement.Data.Schema.sql")))
                    {
                        // Sends the whole script as one command text.
                        connection.Execute(schema.ReadToEnd());
                    }
                    PreparedDatabases.Add(_connectionString);
                }
            }
        }

        /// <exception cref="DataException">The database cannot be reached.</exception>
        public NpgsqlConnection Open()
        {
            var connection = new NpgsqlConnection(_connectionString);
            try
            {
                connection.Open();
                return connection;
            }
            catch (NpgsqlException e)
            {
                // Disposes the connection that failed to open, then rethrows as DataException with
                // the original exception inside.
                connection.Dispose();
                throw new DataException("The database cannot be reached: " + e.Message, e);
            }
        }

        public int Execute(string sql, params object[] values)
        {
            using (var connection = Open())
            {
                // Returns the number of rows affected, and closes the connection on return.
                return connection.Execute(sql, values);
            }
        }

        public List<T> Read<T>(string sql, Func<IDataRecord, T> map, params object[] values)
        {
            using (var connection = Open())
            {
                // All rows are mapped into the list before the connection closes, so the list
                // stays usable afterwards.
                return connection.Read(sql, map, values);
            }
        }
    }

    /// <summary>
    /// Commands whose values are passed as the parameters @p0, @p1, ... in order.
    /// </summary>
    public static class SqlExtensions
    {
        public static int Execute(this NpgsqlConnection connection, string sql, params object[] values)
        {
            using (var command = Command(connection, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static List<T> Read<T>(this NpgsqlConnection connection, string sql, Func<IDataRecord, T> map, params object[] values)
        {
            var list = new List<T>();
            using (var command = Command(connection, sql, values))
            using (var reader = command.ExecuteReader())
            {
                // map receives the reader itself, so it must copy values out before the next row
                // is read.
                while (reader.Read())
                {
                    list.Add(map(reader));
                }
            }
            return list;
        }

        /// <summary>
        /// The text of a nullable column.
        /// </summary>
        public static string Text(this IDataRecord record, int index)
        {
            // Gives null for a NULL column instead of throwing.
            return record.IsDBNull(index) ? null : record.GetString(index);
        }

        private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, object[] values)
        {
            var command = new NpgsqlCommand(sql, connection);
            for (var i = 0; i < values.Length; i++)
            {
                // A null becomes DBNull.Value, the ADO.NET form of SQL NULL; for example, values {
                // 5, null } bind @p0 = 5 and @p1 = NULL.
                command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }
    }
}
