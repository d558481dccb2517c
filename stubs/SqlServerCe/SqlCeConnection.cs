// Stand-in for SqlCeConnection of Microsoft SQL Server Compact (System.Data.SqlServerCe), which
// exists only on Windows: it opens the database file as an SQLite file through Mono.Data.Sqlite.
// SQLite files carry no password, so a Password in the connection string is not checked.
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A connection to a database file ("Data Source=file;Password=...").
    /// </summary>
    public class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Connection;

        public SqlCeConnection(string connectionString)
        {
            Connection = new SqliteConnection("Data Source=" + DataSourceOf(connectionString) + ";Version=3;");
        }

        public void Open()
        {
            Connection.Open();
        }

        public void Close()
        {
            Connection.Close();
        }

        public void Dispose()
        {
            Connection.Dispose();
        }

        internal static string DataSourceOf(string connectionString)
        {
            Match m = Regex.Match(connectionString ?? "", @"Data Source\s*=\s*([^;]+)", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new ArgumentException("连接字符串缺少 Data Source");
            }
            return m.Groups[1].Value.Trim();
        }
    }
}
