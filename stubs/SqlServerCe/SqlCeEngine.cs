// Stand-in for SqlCeEngine of Microsoft SQL Server Compact (System.Data.SqlServerCe), which exists
// only on Windows: here a database file is an SQLite file, opened through Mono.Data.Sqlite.
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Creates an empty database file.
    /// </summary>
    public class SqlCeEngine : IDisposable
    {
        private readonly string dataSource;

        public SqlCeEngine(string connectionString)
        {
            dataSource = SqlCeConnection.DataSourceOf(connectionString);
        }

        /// <summary>
        /// Creates the file; fails when it exists, as SQL Server Compact does.
        /// </summary>
        public void CreateDatabase()
        {
            if (IO.File.Exists(dataSource))
            {
                throw new InvalidOperationException("数据库文件已存在: " + dataSource);
            }
            SqliteConnection.CreateFile(dataSource);
        }

        public void Dispose()
        {
        }
    }
}
