// Stand-in for Jet / OLE DB (System.Data.OleDb), which Mono does not have. Every connection opens
// one SQLite database beside the program (Mono.Data.Sqlite), made from CopyPP.sql when missing.
// The Jet SQL that the jobs send is rewritten for SQLite: "delete * from T", "update A inner join
// B on ... set A.c = ... where ...", and "'text'+column" as text concatenation.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbException : DbException
    {
        public OleDbException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class OleDbConnection
    {
        internal SqliteConnection sqlite;

        /// <summary>
        /// The connection string is ignored here; System.Data.OleDb uses it to pick the provider
        /// and data source, while this stub always opens the SQLite file beside the program.
        /// </summary>
        public OleDbConnection(string connectionString)
        {
        }

        static string DatabaseFile
        {
            get { return Path.Combine(Application.StartupPath, "CopyPP.db"); }
        }

        public void Open()
        {
            if (sqlite != null)
            {
                throw new InvalidOperationException("The connection is already open.");
            }
            bool create = !File.Exists(DatabaseFile);
            sqlite = new SqliteConnection("Data Source=" + DatabaseFile + ";Version=3;Default Timeout=10");
            OleDbCommand.Run(() =>
            {
                sqlite.Open();
                if (create)
                {
                    using (SqliteCommand schema = new SqliteCommand(File.ReadAllText(Path.Combine(Application.StartupPath, "CopyPP.sql")), sqlite))
                    {
                        schema.ExecuteNonQuery();
                    }
                }
                return 0;
            });
        }

        public void Close()
        {
            if (sqlite != null)
            {
                sqlite.Close();
                sqlite = null;
            }
        }

        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(OleDbCommand.Run(() => sqlite.BeginTransaction()));
        }
    }

    public class OleDbTransaction
    {
        internal SqliteTransaction sqlite;

        internal OleDbTransaction(SqliteTransaction transaction)
        {
            sqlite = transaction;
        }

        public void Commit()
        {
            OleDbCommand.Run(() => { sqlite.Commit(); return 0; });
        }

        public void Rollback()
        {
            OleDbCommand.Run(() => { sqlite.Rollback(); return 0; });
        }
    }

    public class OleDbParameterCollection
    {
        internal List<object> values = new List<object>();

        public void AddWithValue(string name, object value)
        {
            values.Add(value ?? DBNull.Value);
        }

        public void Clear()
        {
            values.Clear();
        }
    }

    public class OleDbCommand : IDisposable
    {
        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbTransaction Transaction { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public OleDbCommand()
        {
        }

        public OleDbCommand(string commandText)
        {
            CommandText = commandText;
        }

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        /// <summary>Runs a SQLite call, turning each database error into an OleDbException.</summary>
        internal static T Run<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (SqliteException e)
            {
                throw new OleDbException(e.Message, e);
            }
        }

        internal SqliteCommand ToSqlite()
        {
            if (Connection == null || Connection.sqlite == null)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
            SqliteCommand command = new SqliteCommand(ToSqliteText(CommandText), Connection.sqlite);
            if (Transaction != null)
            {
                command.Transaction = Transaction.sqlite;
            }
            for (int i = 0; i < Parameters.values.Count; i++)
            {
                command.Parameters.Add(new SqliteParameter("@p" + (i + 1), Parameters.values[i]));
            }
            return command;
        }

        /// <summary>
        /// Numbers the positional parameters (@p1, @p2 ...) so that they keep their values when a
        /// statement is rearranged, then rewrites the Jet forms the jobs use.
        /// </summary>
        internal static string ToSqliteText(string sql)
        {
            StringBuilder numbered = new StringBuilder();
            bool quoted = false;
            int count = 0;
            foreach (char c in sql)
            {
                quoted ^= c == '\'';
                numbered.Append(c == '?' && !quoted ? "@p" + (++count) : c.ToString());
            }
            sql = numbered.ToString();
            sql = Regex.Replace(sql, @"^\s*delete\s+\*\s+from\b", "delete from", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"('(?:[^']|'')*')\s*\+", "$1 ||");
            sql = Regex.Replace(sql, @"\+\s*('(?:[^']|'')*')", "|| $1");
            Match join = Regex.Match(sql, @"^\s*update\s+(\w+)\s+inner\s+join\s+(\w+)\s+on\s+(.+?)\s+set\s+(.+?)(?:\s+where\s+(.+))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (join.Success)
            {
                string target = join.Groups[1].Value;
                string assignments = Regex.Replace(join.Groups[4].Value, @"(^|,)\s*" + target + @"\.", "$1 ", RegexOptions.IgnoreCase);
                sql = "update " + target + " set " + assignments + " from " + join.Groups[2].Value + " where (" + join.Groups[3].Value + ")"
                    + (join.Groups[5].Success ? " and (" + join.Groups[5].Value + ")" : "");
            }
            return sql;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = ToSqlite())
            {
                return Run(() => command.ExecuteNonQuery());
            }
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand command = ToSqlite())
            {
                return Run(() => command.ExecuteScalar());
            }
        }

        /// <summary>Reads every row at once, so no statement stays open while the caller reads.</summary>
        public OleDbDataReader ExecuteReader()
        {
            using (SqliteCommand command = ToSqlite())
            {
                return Run(() =>
                {
                    List<object[]> rows = new List<object[]>();
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                    }
                    return new OleDbDataReader(rows);
                });
            }
        }

        /// <summary>
        /// Does nothing here, unlike System.Data.OleDb, whose Dispose frees the command; each
        /// Execute call disposes its own SQLite command instead.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class OleDbDataReader
    {
        List<object[]> rows;
        int current = -1;

        internal OleDbDataReader(List<object[]> rows)
        {
            this.rows = rows;
        }

        public bool Read()
        {
            return ++current < rows.Count;
        }

        public string GetString(int i)
        {
            return (string)rows[current][i];
        }

        public int GetInt32(int i)
        {
            object value = rows[current][i];
            // Accepts the 64-bit integers SQLite returns and throws OverflowException when they do
            // not fit, where System.Data.OleDb's GetInt32 throws InvalidCastException for a column
            // that is not Int32.
            return value is long ? checked((int)(long)value) : (int)value;
        }

        /// <summary>
        /// Does nothing here, since all rows were read before the reader was returned; in
        /// System.Data.OleDb, Close frees the connection for other commands.
        /// </summary>
        public void Close()
        {
        }
    }

    public class OleDbDataAdapter
    {
        OleDbCommand command;

        public OleDbDataAdapter(OleDbCommand command)
        {
            this.command = command;
        }

        public OleDbDataAdapter(string commandText, OleDbConnection connection)
        {
            command = new OleDbCommand(commandText, connection);
        }

        public int Fill(DataSet dataSet)
        {
            return Fill(dataSet, "Table");
        }

        public int Fill(DataSet dataSet, string tableName)
        {
            // Returns every row now in the table, including rows loaded earlier, whereas
            // System.Data.OleDb's Fill returns only the rows it added: 5 existing rows plus 3 read
            // gives 8 here, 3 there.
            DataTable table = dataSet.Tables.Contains(tableName) ? dataSet.Tables[tableName] : dataSet.Tables.Add(tableName);
            using (SqliteCommand sqlite = command.ToSqlite())
            {
                return OleDbCommand.Run(() =>
                {
                    using (SqliteDataReader reader = sqlite.ExecuteReader())
                    {
                        table.Load(reader);
                    }
                    return table.Rows.Count;
                });
            }
        }
    }
}
