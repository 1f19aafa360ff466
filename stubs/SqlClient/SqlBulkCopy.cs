// SQL Server stand-in: System.Data.SqlClient over SQLite (Mono.Data.Sqlite), compiled into the exe
// only off Windows. Only the members this program calls are here.
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    public enum SqlBulkCopyOptions
    {
        Default = 0
    }

    /// <summary>
    /// Writes a DataTable's rows into DestinationTableName through the column mappings, in the
    /// caller's transaction.
    /// </summary>
    public class SqlBulkCopy : IDisposable
    {
        private readonly SqlConnection connection;
        private readonly SqlTransaction transaction;

        public SqlBulkCopy(SqlConnection connection, SqlBulkCopyOptions copyOptions, SqlTransaction externalTransaction)
        {
            this.connection = connection;
            transaction = externalTransaction;
            ColumnMappings = new SqlBulkCopyColumnMappingCollection();
        }

        public string DestinationTableName { get; set; }
        public int BatchSize { get; set; }
        public int BulkCopyTimeout { get; set; }
        public SqlBulkCopyColumnMappingCollection ColumnMappings { get; private set; }

        public void WriteToServer(DataTable table)
        {
            string sql = "insert into " + DestinationTableName + "(" + string.Join(",", ColumnMappings.Select(m => m.Value))
                + ") values(" + string.Join(",", ColumnMappings.Select((m, i) => "@p" + i)) + ")";
            foreach (DataRow row in table.Rows)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, connection.Inner, transaction.Inner))
                {
                    cmd.CommandTimeout = BulkCopyTimeout;
                    int i = 0;
                    foreach (KeyValuePair<string, string> mapping in ColumnMappings)
                        cmd.Parameters.AddWithValue("@p" + i++, row[mapping.Key]);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Source column to destination column, in the order they were added.</summary>
    public class SqlBulkCopyColumnMappingCollection : List<KeyValuePair<string, string>>
    {
        public void Add(string sourceColumn, string destinationColumn)
        {
            Add(new KeyValuePair<string, string>(sourceColumn, destinationColumn));
        }
    }
}
