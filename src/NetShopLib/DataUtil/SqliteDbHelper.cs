using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace DataUtil
{
    /// <summary>
    /// IDbHelper over an SQLite file (Mono.Data.Sqlite). The SQL given by the callers runs as it is;
    /// the two SQL Server CE statements about identity columns are skipped, as SQLite numbers rows
    /// past the largest id by itself.
    /// </summary>
    public class SqliteDbHelper : IDbHelper
    {
        /// <summary>
        /// The first alternative takes a whole single-quoted literal, so a mark inside one is
        /// handled with its literal; the second takes a bare {n}, with the number in group 1.
        /// </summary>
        private static readonly Regex ArgMark = new Regex(@"'[^']*'|\{(\d+)\}");
        /// <summary>
        /// Matches only at the start of the SQL, ignoring case; ExecuteNonQuery returns 0 for these
        /// without running them.
        /// </summary>
        private static readonly Regex IdentityStatement = new Regex(@"^\s*(SET\s+IDENTITY_INSERT\b|ALTER\s+TABLE\s+\S+\s+ALTER\s+COLUMN\s+\w+\s+IDENTITY\b)", RegexOptions.IgnoreCase);
        /// <summary>
        /// Keyed by file path and table name, ignoring case, so helpers on the same file share
        /// entries; every access locks the dictionary.
        /// </summary>
        private static readonly Dictionary<string, IList<Field>> FieldCache = new Dictionary<string, IList<Field>>(StringComparer.OrdinalIgnoreCase);

        private readonly string dbFile;
        /// <summary>
        /// Both this and trans are non-null only while a transaction is open, and Run picks its
        /// connection by that.
        /// </summary>
        private SqliteConnection transConn;
        private SqliteTransaction trans;
        /// <summary>
        /// Set after every statement Run executes, not only inserts.
        /// </summary>
        private long lastInsertId;

        public SqliteDbHelper(string dbFile)
        {
            this.dbFile = dbFile;
        }

        public string DbFile
        {
            get { return dbFile; }
        }

        /// <summary>
        /// The schema text runs as one batch in one transaction; on failure it is rolled back and
        /// the exception rethrown. The cache is cleared so column lists read earlier for this path
        /// are dropped.
        /// </summary>
        public static void CreateDatabase(string dbFile, string schemaFile)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(dbFile));
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            SqliteDbHelper helper = new SqliteDbHelper(dbFile);
            helper.BeginTransaction();
            try
            {
                helper.ExecuteNonQuery(File.ReadAllText(schemaFile, Encoding.UTF8));
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
            lock (FieldCache) FieldCache.Clear();
        }

        private SqliteConnection Open()
        {
            SqliteConnection conn = new SqliteConnection("Data Source=" + dbFile + ";Version=3;");
            conn.Open();
            // Makes a statement on a locked file wait up to 30 seconds instead of failing at once.
            using (SqliteCommand cmd = new SqliteCommand("PRAGMA busy_timeout=30000;", conn)) cmd.ExecuteNonQuery();
            return conn;
        }

        public void BeginTransaction()
        {
            // A second BeginTransaction joins the open one, and the first Commit or Rollback ends
            // it.
            if (trans != null) return;
            transConn = Open();
            trans = transConn.BeginTransaction();
        }

        public void Commit()
        {
            if (trans == null) return;
            // The finally returns the helper to per-statement connections even when the commit
            // throws.
            try { trans.Commit(); }
            finally { EndTransaction(); }
        }

        public void Rollback()
        {
            if (trans == null) return;
            try { trans.Rollback(); }
            finally { EndTransaction(); }
        }

        private void EndTransaction()
        {
            trans.Dispose();
            trans = null;
            transConn.Close();
            transConn = null;
        }

        public void Close()
        {
            // Without a transaction no connection is held, so there is nothing to close.
            if (trans != null) Rollback();
        }

        private T Run<T>(string sql, object[] args, Func<SqliteCommand, T> work)
        {
            // last_insert_rowid belongs to the connection, so it is read on conn before a fresh
            // connection is closed in the finally.
            SqliteConnection conn = trans != null ? transConn : Open();
            try
            {
                using (SqliteCommand cmd = new SqliteCommand(Prepare(sql, args), conn))
                {
                    if (trans != null) cmd.Transaction = trans;
                    if (args != null)
                    {
                        for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, ToDbValue(args[i]));
                    }
                    T result = work(cmd);
                    using (SqliteCommand idCmd = new SqliteCommand("select last_insert_rowid()", conn))
                    {
                        lastInsertId = Convert.ToInt64(idCmd.ExecuteScalar());
                    }
                    return result;
                }
            }
            finally
            {
                if (trans == null) conn.Close();
            }
        }

        /// <summary>
        /// {n} marks become the parameter @pn; inside a quoted literal the literal is split around it.
        /// </summary>
        private static string Prepare(string sql, object[] args)
        {
            // With no arguments the SQL runs as written, so braces in it stay.
            if (args == null || args.Length == 0) return sql;
            return ArgMark.Replace(sql, m =>
            {
                if (m.Groups[1].Success) return "@p" + m.Groups[1].Value;
                // For example, like '%{0}%' becomes like '%' || @p0 || '%', joining the argument
                // into the literal.
                return Regex.Replace(m.Value, @"\{(\d+)\}", n => "' || @p" + n.Groups[1].Value + " || '");
            });
        }

        internal static object ToDbValue(object value)
        {
            // bool becomes 1 or 0, an enum its int value, and decimal becomes double.
            if (value == null) return DBNull.Value;
            if (value is bool) return (bool)value ? 1 : 0;
            if (value is Enum) return Convert.ToInt32(value);
            if (value is decimal) return Convert.ToDouble(value);
            return value;
        }

        public int ExecuteNonQuery(string sql, params object[] args)
        {
            if (IdentityStatement.IsMatch(sql)) return 0;
            return Run(sql, args, cmd => cmd.ExecuteNonQuery());
        }

        public object ExecuteScalar(string sql, params object[] args)
        {
            return Run(sql, args, cmd =>
            {
                object value = cmd.ExecuteScalar();
                // A query with no row yields DBNull; a long in int range becomes int, so count(*)
                // gives 5, not 5L.
                return value == null ? DBNull.Value : ToInt32IfFits(value);
            });
        }

        public DataTable ExecuteDataTable(string sql, params object[] args)
        {
            return Run(sql, args, cmd =>
            {
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    return ToDataTable(reader);
                }
            });
        }

        /// <summary>
        /// The rows of a reader. Whole numbers that all fit in an int come back as int, as the
        /// int columns of the old store did.
        /// </summary>
        private static DataTable ToDataTable(SqliteDataReader reader)
        {
            int count = reader.FieldCount;
            Type[] types = new Type[count];
            // The reader's type for the column; a null type makes the column object.
            for (int i = 0; i < count; i++) types[i] = reader.GetFieldType(i) ?? typeof(object);
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] values = new object[count];
                for (int i = 0; i < count; i++)
                {
                    // A value that cannot take the column's type becomes DBNull rather than
                    // failing the read.
                    try { values[i] = Fit(reader.GetValue(i), types[i]); }
                    catch (Exception) { values[i] = DBNull.Value; }
                }
                rows.Add(values);
            }
            DataTable dt = new DataTable();
            for (int i = 0; i < count; i++)
            {
                // One value such as 3000000000 keeps the whole column long; otherwise the column
                // and its values become int.
                if (types[i] == typeof(long) && rows.All(r => r[i] == DBNull.Value || ((long)r[i] >= int.MinValue && (long)r[i] <= int.MaxValue)))
                {
                    types[i] = typeof(int);
                    foreach (object[] r in rows) if (r[i] != DBNull.Value) r[i] = (int)(long)r[i];
                }
                string name = reader.GetName(i);
                string unique = name;
                // Repeated names from a join get numbers: id, id1, id2.
                for (int n = 1; dt.Columns.Contains(unique); n++) unique = name + n;
                dt.Columns.Add(unique, types[i]);
            }
            foreach (object[] r in rows) dt.Rows.Add(r);
            // Marks the loaded rows Unchanged.
            dt.AcceptChanges();
            return dt;
        }

        internal static object ToInt32IfFits(object value)
        {
            if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue) return (int)(long)value;
            return value;
        }

        private static object Fit(object value, Type type)
        {
            // Values already of the column's type pass as they are; others go through
            // Convert.ChangeType, and a failed conversion yields DBNull.
            if (value == null || value == DBNull.Value || type == typeof(object) || type.IsInstanceOfType(value)) return value ?? DBNull.Value;
            try { return Convert.ChangeType(value, type); }
            catch (Exception) { return DBNull.Value; }
        }

        public long LastInsertId()
        {
            return lastInsertId;
        }

        public IList<string> GetDBTables()
        {
            List<string> list = new List<string>();
            foreach (DataRow row in ExecuteDataTable("select name from sqlite_master where type='table' and name not like 'sqlite_%' order by name").Rows)
            {
                list.Add(row[0].ToString());
            }
            return list;
        }

        public bool IfExistTable(string tableName)
        {
            // table_info returns no rows for a table that does not exist.
            return GetFields(tableName).Count > 0;
        }

        public IList<Field> GetFields(string tableName)
        {
            string key = dbFile + "|" + tableName;
            lock (FieldCache)
            {
                IList<Field> cached;
                // The cached list instance itself is returned to every caller.
                if (FieldCache.TryGetValue(key, out cached)) return cached;
            }
            List<Field> fields = new List<Field>();
            // The name is quoted in brackets; removing "]" keeps it from ending the quote.
            DataTable info = ExecuteDataTable("PRAGMA table_info([" + tableName.Replace("]", "") + "])");
            foreach (DataRow row in info.Rows)
            {
                // pk is the column's position in the primary key, 0 for other columns.
                bool isKey = Convert.ToInt64(row["pk"]) > 0;
                string type = Convert.ToString(row["type"]);
                fields.Add(new Field
                {
                    FieldName = row["name"].ToString(),
                    IsKey = isKey,
                    AutoIncrease = isKey && type.Equals("integer", StringComparison.OrdinalIgnoreCase)
                });
            }
            // An empty result is not cached, so a table created later is still found.
            if (fields.Count > 0)
            {
                lock (FieldCache) FieldCache[key] = fields;
            }
            return fields;
        }

        public Field GetField(string tableName, string fieldName)
        {
            foreach (Field f in GetFields(tableName))
            {
                // Names are compared ignoring case; null when the table has no such column.
                if (string.Equals(f.FieldName, fieldName, StringComparison.OrdinalIgnoreCase)) return f;
            }
            return null;
        }
    }
}
