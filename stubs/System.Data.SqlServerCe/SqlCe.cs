// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which can't be had here. A database
// file is a SQLite database: the connection, command, parameters and engine hand the work on to
// Microsoft.Data.Sqlite, which runs over the system's sqlite3 library. Result sets hold a query's
// rows in memory and write their deletes and inserts to its table.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeException : Exception
    {
        /// <summary>The HRESULT of a query on a table that does not exist (DB_E_NOTABLE).</summary>
        private const int TableNotFound = -2147217865;

        public SqlCeException(string message, Exception inner) : base(message, inner)
        {
            SqliteException sqlite = inner as SqliteException;
            NativeError = sqlite != null ? sqlite.SqliteErrorCode : 0;
            if (message.StartsWith("SQLite Error 1: 'no such table", StringComparison.Ordinal))
            {
                HResult = TableNotFound;
            }
        }

        public int NativeError { get; private set; }
    }

    public class SqlCeConnection : IDisposable
    {
        static SqlCeConnection()
        {
            SQLitePCL.Batteries_V2.Init();
        }

        public SqlCeConnection() : this(string.Empty) { }

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        internal SqliteConnection Inner { get; private set; }

        public string ConnectionString { get; set; }

        /// <summary>The file named by "Data Source" in the connection string.</summary>
        public string DataSource
        {
            get
            {
                foreach (string part in ConnectionString.Split(';'))
                {
                    int eq = part.IndexOf('=');
                    if (eq > 0 && part.Substring(0, eq).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    {
                        return part.Substring(eq + 1).Trim().Replace('\\', Path.DirectorySeparatorChar);
                    }
                }
                return string.Empty;
            }
        }

        public ConnectionState State
        {
            get { return Inner == null ? ConnectionState.Closed : Inner.State; }
        }

        /// <summary>Opens an existing database file; SQL Server Compact does not create one here.</summary>
        public void Open()
        {
            if (!File.Exists(DataSource))
            {
                throw new SqlCeException("The database file cannot be found: " + DataSource, null);
            }
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DataSource, Mode = SqliteOpenMode.ReadWrite }.ToString());
            Inner.Open();
        }

        public void Close()
        {
            if (Inner != null)
            {
                Inner.Dispose();
                Inner = null;
            }
        }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(string.Empty, this);
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class SqlCeParameter
    {
        public SqlCeParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class SqlCeParameterCollection : List<SqlCeParameter>
    {
        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            SqlCeParameter parameter = new SqlCeParameter(parameterName, value);
            Add(parameter);
            return parameter;
        }
    }

    public class SqlCeCommand : IDisposable
    {
        public SqlCeCommand() : this(string.Empty, null) { }

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
            Parameters = new SqlCeParameterCollection();
        }

        public string CommandText { get; set; }
        public SqlCeConnection Connection { get; set; }
        public SqlCeParameterCollection Parameters { get; private set; }

        private T Run<T>(Func<SqliteCommand, T> action)
        {
            bool opened = false;
            if (Connection.State != ConnectionState.Open)
            {
                Connection.Open();
                opened = true;
            }
            try
            {
                using (SqliteCommand command = Connection.Inner.CreateCommand())
                {
                    command.CommandText = CommandText;
                    foreach (SqlCeParameter parameter in Parameters)
                    {
                        command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value ?? DBNull.Value);
                    }
                    return action(command);
                }
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e.Message, e);
            }
            finally
            {
                if (opened)
                {
                    Connection.Close();
                }
            }
        }

        public int ExecuteNonQuery()
        {
            return Run(c => c.ExecuteNonQuery());
        }

        public object ExecuteScalar()
        {
            return Run(c => c.ExecuteScalar());
        }

        /// <summary>Runs the query and hands each row to the reader callback.</summary>
        public void ExecuteReader(Action<IDataRecord> readRow)
        {
            Run(c =>
            {
                using (SqliteDataReader reader = c.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        readRow(reader);
                    }
                }
                return 0;
            });
        }

        /// <summary>
        /// Runs a "SELECT ... FROM table" query and holds its rows, which can be read, deleted and
        /// added to; the changes go to the table at once.
        /// </summary>
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            SqlCeResultSet resultSet = new SqlCeResultSet(this);
            Run(c =>
            {
                using (SqliteDataReader reader = c.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        resultSet.Columns.Add(reader.GetName(i));
                    }
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        resultSet.Rows.Add(row);
                    }
                }
                return 0;
            });
            return resultSet;
        }

        public void Dispose() { }
    }

    [Flags]
    public enum ResultSetOptions
    {
        None = 0,
        Updatable = 1,
        Scrollable = 2,
        Sensitive = 4,
        Insensitive = 8,
    }

    /// <summary>A row to be added to a result set's table: one value for each column.</summary>
    public class SqlCeUpdatableRecord
    {
        internal readonly object[] Values;

        internal SqlCeUpdatableRecord(int columns)
        {
            Values = new object[columns];
        }

        public void SetString(int ordinal, string value)
        {
            Values[ordinal] = value;
        }

        public void SetDateTime(int ordinal, DateTime value)
        {
            Values[ordinal] = value;
        }
    }

    /// <summary>
    /// The rows of a query on one table, read from the first with ReadFirst and on with Read;
    /// Delete removes the current row from the table, Insert adds a record to it.
    /// </summary>
    public class SqlCeResultSet : IDisposable
    {
        private readonly SqlCeCommand query;
        private int current = -1;

        internal readonly List<string> Columns = new List<string>();
        internal readonly List<object[]> Rows = new List<object[]>();

        internal SqlCeResultSet(SqlCeCommand query)
        {
            this.query = query;
        }

        /// <summary>The table that the query reads, named after its FROM.</summary>
        private string Table
        {
            get
            {
                string[] words = query.CommandText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                int from = Array.FindIndex(words, w => w.Equals("FROM", StringComparison.OrdinalIgnoreCase));
                return words[from + 1];
            }
        }

        public bool ReadFirst()
        {
            current = 0;
            return current < Rows.Count;
        }

        public bool Read()
        {
            current++;
            return current < Rows.Count;
        }

        public int GetOrdinal(string name)
        {
            return Columns.FindIndex(c => c.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public string GetString(int ordinal)
        {
            return (string)Rows[current][ordinal];
        }

        public DateTime GetDateTime(int ordinal)
        {
            return Convert.ToDateTime(Rows[current][ordinal], System.Globalization.CultureInfo.InvariantCulture);
        }

        public SqlCeUpdatableRecord CreateRecord()
        {
            return new SqlCeUpdatableRecord(Columns.Count);
        }

        /// <summary>Deletes the table's row that holds the current row's values.</summary>
        public void Delete()
        {
            List<string> matches = new List<string>();
            SqlCeCommand delete = new SqlCeCommand(string.Empty, query.Connection);
            for (int i = 0; i < Columns.Count; i++)
            {
                matches.Add(Columns[i] + " IS @p" + i);
                delete.Parameters.AddWithValue("@p" + i, Rows[current][i]);
            }
            delete.CommandText = "DELETE FROM " + Table + " WHERE rowid IN (SELECT rowid FROM " + Table + " WHERE " + string.Join(" AND ", matches) + " LIMIT 1)";
            delete.ExecuteNonQuery();
        }

        public void Insert(SqlCeUpdatableRecord record)
        {
            List<string> names = new List<string>();
            SqlCeCommand insert = new SqlCeCommand(string.Empty, query.Connection);
            for (int i = 0; i < Columns.Count; i++)
            {
                names.Add("@p" + i);
                insert.Parameters.AddWithValue("@p" + i, record.Values[i]);
            }
            insert.CommandText = "INSERT INTO " + Table + " (" + string.Join(", ", Columns) + ") VALUES (" + string.Join(", ", names) + ")";
            insert.ExecuteNonQuery();
        }

        public void Close() { }

        public void Dispose() { }
    }

    /// <summary>Creates an empty database file.</summary>
    public class SqlCeEngine : IDisposable
    {
        private readonly SqlCeConnection connection;

        public SqlCeEngine(string connectionString)
        {
            connection = new SqlCeConnection(connectionString);
        }

        public void CreateDatabase()
        {
            if (File.Exists(connection.DataSource))
            {
                throw new SqlCeException("The database file already exists: " + connection.DataSource, null);
            }
            using (SqliteConnection created = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = connection.DataSource, Mode = SqliteOpenMode.ReadWriteCreate }.ToString()))
            {
                created.Open();
            }
        }

        public void Dispose() { }
    }
}
