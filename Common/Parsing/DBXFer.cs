using System;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Common.Parsing
{
    /// <summary>
    /// Reads the timetable database. The engine hands over a Jet OLE DB connection string; OLE DB
    /// does not exist under Mono, so the file named by its Data Source is opened as an SQLite
    /// database (Mono.Data.Sqlite) and the engine's SQL runs on it as it stands.
    /// </summary>
    public class DBXFer : IDisposable
    {
        private readonly SqliteConnection connection;

        public DBXFer(string connectionString)
        {
            DbConnectionStringBuilder parts = new DbConnectionStringBuilder();
            parts.ConnectionString = connectionString;
            object dataSource;
            if (!parts.TryGetValue("Data Source", out dataSource) || string.IsNullOrEmpty(dataSource as string))
            {
                throw new ArgumentException("The connection string names no Data Source.", "connectionString");
            }
            SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
            sqlite.DataSource = (string)dataSource;
            sqlite.FailIfMissing = true;
            sqlite.ReadOnly = true;
            connection = new SqliteConnection(sqlite.ConnectionString);
            connection.Open();
        }

        /// <summary>Runs a query and returns its reader; the caller closes the reader.</summary>
        public DbDataReader Command(string sql)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteReader();
            }
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
