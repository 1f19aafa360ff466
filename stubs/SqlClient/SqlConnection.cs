// SQL Server stand-in: System.Data.SqlClient over SQLite (Mono.Data.Sqlite), compiled into the exe
// only off Windows. Only the members this program calls are here.
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Opens the SQLite file named by the connection string's database (DataBase= or Database=),
    /// beside the exe. A file without tables gets db/schema.sql run on it at first open.
    /// </summary>
    public class SqlConnection : IDisposable
    {
        internal static readonly string ScriptDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db");
        private static readonly object schemaLock = new object();
        internal readonly SqliteConnection Inner;

        public SqlConnection(string connectionString)
        {
            string database = Regex.Match(connectionString, @"(?i)(?:^|;)\s*Database\s*=\s*([^;]*)").Groups[1].Value.Trim();
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, database + ".db");
            Inner = new SqliteConnection("Data Source=" + file + ";Version=3");
        }

        public ConnectionState State { get { return Inner.State; } }

        public void Open()
        {
            Inner.Open();
            // Connections from several threads wait for each other's locks rather than fail.
            Run("PRAGMA busy_timeout = 30000");
            lock (schemaLock)
            {
                using (SqliteCommand cmd = new SqliteCommand("select count(*) from sqlite_master where type = 'table'", Inner))
                {
                    if (Convert.ToInt64(cmd.ExecuteScalar()) == 0)
                        Run(File.ReadAllText(Path.Combine(ScriptDir, "schema.sql")));
                }
            }
        }

        private void Run(string sql)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, Inner))
                cmd.ExecuteNonQuery();
        }

        public SqlTransaction BeginTransaction()
        {
            return new SqlTransaction(Inner.BeginTransaction());
        }

        public void Close()
        {
            Inner.Close();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public class SqlTransaction : IDisposable
    {
        internal readonly SqliteTransaction Inner;
        /// <summary>After Commit or Rollback a command given this transaction runs outside any.</summary>
        internal bool Completed;

        internal SqlTransaction(SqliteTransaction inner)
        {
            Inner = inner;
        }

        public void Commit()
        {
            Inner.Commit();
            Completed = true;
        }

        public void Rollback()
        {
            Inner.Rollback();
            Completed = true;
        }

        /// <summary>Rolls back a transaction that was neither committed nor rolled back.</summary>
        public void Dispose()
        {
            if (!Completed)
                Rollback();
        }
    }
}
