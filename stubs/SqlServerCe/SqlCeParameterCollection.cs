// Stand-in for SqlCeParameterCollection of Microsoft SQL Server Compact (System.Data.SqlServerCe),
// which exists only on Windows: it hands the values on to the SQLite command.
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// The parameters of a command.
    /// </summary>
    public class SqlCeParameterCollection
    {
        private readonly SqliteCommand command;

        internal SqlCeParameterCollection(SqliteCommand command)
        {
            this.command = command;
        }

        public void AddWithValue(string parameterName, object value)
        {
            command.Parameters.AddWithValue(parameterName, value ?? DBNull.Value);
        }
    }
}
