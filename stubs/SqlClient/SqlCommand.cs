// SQL Server stand-in: System.Data.SqlClient over SQLite (Mono.Data.Sqlite), compiled into the exe
// only off Windows. Only the members this program calls are here.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Sends the program's SQL as it is, translating only what SQLite lacks: getdate(), the table
    /// hints with(nolock) and with(updlock,holdlock) (a transaction here holds the database's write
    /// lock from its start, which keeps out other writers as those locks would), and "exec NAME
    /// args", which runs db/NAME.sql with the arguments bound, in order, to the @names on that
    /// script's first line.
    /// </summary>
    public class SqlCommand
    {
        public SqlCommand(string cmdText, SqlConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
            Parameters = new SqlParameterCollection();
        }

        public string CommandText { get; set; }
        public SqlConnection Connection { get; set; }
        public CommandType CommandType { get; set; }
        public int CommandTimeout { get; set; }
        public SqlTransaction Transaction { get; set; }
        public SqlParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand cmd = Translate())
                return cmd.ExecuteNonQuery();
        }

        internal SqliteCommand Translate()
        {
            SqliteCommand cmd = Connection.Inner.CreateCommand();
            cmd.CommandTimeout = CommandTimeout;
            if (Transaction != null && !Transaction.Completed)
                cmd.Transaction = Transaction.Inner;
            string sql = Regex.Replace(CommandText, @"(?i)with\s*\(\s*(nolock|updlock|holdlock)(\s*,\s*(nolock|updlock|holdlock))*\s*\)", "");
            sql = Regex.Replace(sql, @"(?i)getdate\s*\(\s*\)", "datetime('now','localtime')");
            Match exec = Regex.Match(sql, @"^\s*exec\s+(\w+)(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!exec.Success)
            {
                foreach (SqlParameter p in Parameters.Where(p => p.Direction == ParameterDirection.Input))
                    cmd.Parameters.AddWithValue(p.ParameterName, p.Value ?? DBNull.Value);
                cmd.CommandText = sql;
                return cmd;
            }
            string script = File.ReadAllText(Path.Combine(SqlConnection.ScriptDir, exec.Groups[1].Value + ".sql"));
            List<string> names = Regex.Matches(script.Split('\n')[0], @"@\w+").Cast<Match>().Select(m => m.Value).ToList();
            List<string> args = Regex.Matches(exec.Groups[2].Value, @"'(?:[^']|'')*'|[^\s,']+").Cast<Match>().Select(m => m.Value).ToList();
            for (int i = 0; i < args.Count && i < names.Count; i++)
                cmd.Parameters.AddWithValue(names[i], Argument(args[i]));
            cmd.CommandText = script;
            return cmd;
        }

        /// <summary>A 'quoted' string, an @parameter of this command, or a number.</summary>
        private object Argument(string arg)
        {
            if (arg.StartsWith("'"))
                return arg.Substring(1, arg.Length - 2).Replace("''", "'");
            if (arg.StartsWith("@"))
                return Parameters.First(p => p.ParameterName == arg).Value;
            long whole;
            if (long.TryParse(arg, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
                return whole;
            return double.Parse(arg, CultureInfo.InvariantCulture);
        }
    }

    public class SqlDataAdapter : IDisposable
    {
        public SqlDataAdapter(string selectCommandText, SqlConnection selectConnection)
        {
            SelectCommand = new SqlCommand(selectCommandText, selectConnection);
        }

        public SqlCommand SelectCommand { get; set; }

        /// <summary>Each result set of the SQL becomes a table: srcTable, srcTable1, ...</summary>
        public int Fill(DataSet dataSet, string srcTable)
        {
            using (SqliteCommand cmd = SelectCommand.Translate())
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(cmd))
                return adapter.Fill(dataSet, srcTable);
        }

        public void Dispose()
        {
        }
    }

    public class SqlParameter
    {
        public SqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
            Direction = ParameterDirection.Input;
        }

        /// <summary>Only input parameters are bound, so a ReturnValue parameter is kept and not sent.</summary>
        public SqlParameter(string parameterName, SqlDbType dbType, int size, ParameterDirection direction, bool isNullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value)
            : this(parameterName, value)
        {
            Direction = direction;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
        public ParameterDirection Direction { get; set; }
    }

    public class SqlParameterCollection : List<SqlParameter>
    {
    }
}
