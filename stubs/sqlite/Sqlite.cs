// Stand-in for Mono.Data.Sqlite (SqliteConnection, SqliteCommand, SqliteParameterCollection, SqliteDataReader),
// written for this project's build; not the library. Each call is handed on to Microsoft.Data.Sqlite.
using System;
using System.Data;

namespace Mono.Data.Sqlite
{
    public class SqliteConnection : IDisposable
    {
        private readonly Microsoft.Data.Sqlite.SqliteConnection inner;

        public SqliteConnection(string connectionString)
        {
            const string prefix = "URI=file:";
            if (connectionString.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                connectionString = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder
                {
                    DataSource = connectionString.Substring(prefix.Length)
                }.ToString();
            }
            inner = new Microsoft.Data.Sqlite.SqliteConnection(connectionString);
        }

        public void Open()
        {
            inner.Open();
        }

        public void Close()
        {
            inner.Close();
        }

        public void Dispose()
        {
            inner.Dispose();
        }

        public SqliteCommand CreateCommand()
        {
            return new SqliteCommand(inner.CreateCommand());
        }
    }

    /// <summary>
    /// Unlike Mono.Data.Sqlite's SqliteCommand, which derives from DbCommand and is disposable,
    /// this wrapper and the reader below have no Dispose, so neither can be used in a using
    /// statement.
    /// </summary>
    public class SqliteCommand
    {
        private readonly Microsoft.Data.Sqlite.SqliteCommand inner;

        internal SqliteCommand(Microsoft.Data.Sqlite.SqliteCommand inner)
        {
            this.inner = inner;
            Parameters = new SqliteParameterCollection(inner.Parameters);
        }

        public CommandType CommandType
        {
            get => inner.CommandType;
            set => inner.CommandType = value;
        }

        public string CommandText
        {
            get => inner.CommandText;
            set => inner.CommandText = value;
        }

        public SqliteParameterCollection Parameters { get; }

        public int ExecuteNonQuery()
        {
            return inner.ExecuteNonQuery();
        }

        public SqliteDataReader ExecuteReader()
        {
            return new SqliteDataReader(inner.ExecuteReader());
        }
    }

    public class SqliteParameterCollection
    {
        private readonly Microsoft.Data.Sqlite.SqliteParameterCollection inner;

        internal SqliteParameterCollection(Microsoft.Data.Sqlite.SqliteParameterCollection inner)
        {
            this.inner = inner;
        }

        // Mono binds a null value as SQL NULL; Microsoft.Data.Sqlite wants DBNull.Value.
        public void AddWithValue(string parameterName, object value)
        {
            inner.AddWithValue(parameterName, value ?? DBNull.Value);
        }
    }

    public class SqliteDataReader
    {
        private readonly Microsoft.Data.Sqlite.SqliteDataReader inner;

        internal SqliteDataReader(Microsoft.Data.Sqlite.SqliteDataReader inner)
        {
            this.inner = inner;
        }

        public bool Read()
        {
            return inner.Read();
        }

        public int GetOrdinal(string name)
        {
            return inner.GetOrdinal(name);
        }

        public string GetString(int i)
        {
            return inner.GetString(i);
        }

        public float GetFloat(int i)
        {
            return inner.GetFloat(i);
        }

        public object GetValue(int i)
        {
            return inner.GetValue(i);
        }

        public bool IsDBNull(int i)
        {
            return inner.IsDBNull(i);
        }

        public void Close()
        {
            inner.Close();
        }
    }
}
