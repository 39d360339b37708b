// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which can't be had here. A database
// file is a SQLite database: the connection, command, parameters and engine hand the work on to
// Microsoft.Data.Sqlite, which runs over the system's sqlite3 library.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeException : Exception
    {
        public SqlCeException(string message, Exception inner) : base(message, inner)
        {
            SqliteException sqlite = inner as SqliteException;
            NativeError = sqlite != null ? sqlite.SqliteErrorCode : 0;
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
