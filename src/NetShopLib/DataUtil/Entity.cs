/*
 * Keeps one table row as name/value pairs and builds select, insert, update and delete SQL for its
 * table from the values that were set. The order in which fields are first set drives the column
 * order in generated SQL, and only names that are columns of the table reach the database. Each
 * SQL text carries numbered placeholders {0}, {1}… matched by position to the argument array
 * passed to the helper. The key column is looked up from the table's fields each time it is
 * needed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using CommonUtil;

namespace DataUtil
{
    /// <summary>
    /// One row of a table (active record). Values are read and set by column name, case-insensitive;
    /// the key is the table's primary key column (id). Without a helper each call opens its own
    /// connection; with one, it runs inside that helper's transaction.
    /// </summary>
    public class Entity
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds names in the order they were first set; Fields and the generated column lists
        /// follow this order.
        /// </summary>
        private readonly List<string> order = new List<string>();
        /// <summary>
        /// Null means each read of Helper creates a new helper from the factory.
        /// </summary>
        private IDbHelper helper;

        public Entity()
        {
        }

        public Entity(string tableName)
        {
            TableName = tableName;
        }

        public Entity(string tableName, IDbHelper helper)
        {
            TableName = tableName;
            this.helper = helper;
        }

        public string TableName { get; private set; }

        /// <summary>
        /// When false, an insert writes the key value that was set instead of taking a new one.
        /// </summary>
        public bool AllowAutoIncrease { get; set; } = true;

        protected IDbHelper Helper
        {
            get { return helper ?? DbHelperFactory.GetDbHelper(); }
        }

        public object this[string fieldName]
        {
            get
            {
                object value;
                // A name never set and a stored database null both read as null; ContainsField
                // tells them apart.
                if (fieldName != null && values.TryGetValue(fieldName, out value) && value != DBNull.Value) return value;
                return null;
            }
            set
            {
                // Setting an existing name again keeps its first position.
                if (!values.ContainsKey(fieldName)) order.Add(fieldName);
                values[fieldName] = value;
            }
        }

        public void SetValue(string fieldName, object value)
        {
            this[fieldName] = value;
        }

        public bool ContainsField(string fieldName)
        {
            return values.ContainsKey(fieldName);
        }

        public Field GetField(string fieldName)
        {
            if (!values.ContainsKey(fieldName)) return null;
            return new Field { FieldName = fieldName, FieldValue = this[fieldName] };
        }

        public IList<Field> Fields
        {
            get { return order.Select(GetField).ToList(); }
        }

        public int GetInt(string fieldName) { return DataConvert.ToInt(this[fieldName]); }
        public long GetLong(string fieldName) { return DataConvert.ToLong(this[fieldName]); }
        public decimal GetDecimal(string fieldName) { return DataConvert.ToDecimal(this[fieldName]); }
        public double GetDouble(string fieldName) { return DataConvert.ToDouble(this[fieldName]); }
        public bool GetBoolean(string fieldName) { return DataConvert.ToBoolean(this[fieldName]); }
        public DateTime GetDateTime(string fieldName) { return DataConvert.ToDateTime(this[fieldName]); }
        public DateTime GetDate(string fieldName) { return GetDateTime(fieldName); }

        public string GetString(string fieldName)
        {
            object value = this[fieldName];
            // Null stays null here, whereas DataConvert.ToString would give an empty string.
            return value == null ? null : DataConvert.ToString(value);
        }

        protected string KeyName
        {
            get
            {
                // The first column flagged as key wins; a table with no key column falls back to
                // "id".
                foreach (Field f in Helper.GetFields(TableName))
                {
                    if (f.IsKey) return f.FieldName;
                }
                return "id";
            }
        }

        protected Entity NewOfRow(DataRow row)
        {
            // Creates the runtime type, so a subclass needs a public parameterless constructor.
            // Copying the helper keeps query results in the same transaction as the entity that
            // found them.
            Entity e = (Entity)Activator.CreateInstance(GetType());
            e.TableName = TableName;
            e.helper = helper;
            e.Fill(row);
            return e;
        }

        internal void Fill(DataRow row)
        {
            foreach (DataColumn col in row.Table.Columns)
            {
                // Database nulls are stored as DBNull and read back as null through the indexer.
                this[col.ColumnName] = row[col];
            }
        }

        protected IList<T> ToList<T>(DataTable dt) where T : Entity
        {
            List<T> list = new List<T>();
            foreach (DataRow row in dt.Rows) list.Add((T)NewOfRow(row));
            return list;
        }

        public Entity FindByKey(object key)
        {
            // Returns null when no row has that key.
            return GetFirstByWhere("[" + KeyName + "]={0}", key);
        }

        public IList<Entity> GetAll()
        {
            return ToList<Entity>(Helper.ExecuteDataTable("select * from [" + TableName + "]"));
        }

        public IList<Entity> FindByWhere(string where, params object[] args)
        {
            return ToList<Entity>(FindDtByWhere(where, args));
        }

        public DataTable FindDtByWhere(string where, params object[] args)
        {
            string sql = "select * from [" + TableName + "]";
            // A null, empty or blank condition selects the whole table.
            if (!string.IsNullOrEmpty(where) && where.Trim().Length > 0) sql += " where " + where;
            return Helper.ExecuteDataTable(sql, args);
        }

        public Entity GetFirstByWhere(string where, params object[] args)
        {
            IList<Entity> list = FindByWhere(where, args);
            return list.Count > 0 ? list[0] : null;
        }

        public int CountByWhere(string where, params object[] args)
        {
            string sql = "select count(*) from [" + TableName + "]";
            if (!string.IsNullOrEmpty(where)) sql += " where " + where;
            return DataConvert.ToInt(Helper.ExecuteScalar(sql, args));
        }

        /// <summary>
        /// Values set on this entity whose names are columns of the table.
        /// </summary>
        private List<string> ColumnsSet(bool withKey)
        {
            IDbHelper h = Helper;
            List<string> cols = new List<string>();
            foreach (string name in order)
            {
                // Names are trimmed for the lookup, and set values that are not columns of the
                // table are left out.
                Field f = h.GetField(TableName, name.Trim());
                if (f == null) continue;
                // The key is dropped unless withKey is true, so auto-numbered inserts and all
                // updates never write it.
                if (f.IsKey && !withKey) continue;
                cols.Add(name);
            }
            return cols;
        }

        /// <summary>
        /// Inserts the row and returns its new key, which is also set on the entity.
        /// </summary>
        public int Insert()
        {
            string key = KeyName;
            // The key is written when auto-numbering is off or a positive key was set. With id 15
            // set, 15 is inserted and returned; with id unset or 0, the key column is left out and
            // the database assigns one.
            bool withKey = !AllowAutoIncrease || (values.ContainsKey(key) && this[key] != null && DataConvert.ToInt(this[key]) > 0);
            List<string> cols = ColumnsSet(withKey);
            StringBuilder sql = new StringBuilder("insert into [" + TableName + "] (");
            sql.Append(string.Join(",", cols.Select(c => "[" + c.Trim() + "]")));
            sql.Append(") values (");
            sql.Append(string.Join(",", cols.Select((c, i) => "{" + i + "}")));
            sql.Append(")");
            // With no column values, the row is inserted with the table's defaults and no
            // arguments.
            if (cols.Count == 0) sql = new StringBuilder("insert into [" + TableName + "] default values");
            IDbHelper h = Helper;
            // Raw stored values are passed, DBNull included, not the values the indexer maps to
            // null.
            h.ExecuteNonQuery(sql.ToString(), cols.Select(c => values[c]).ToArray());
            // LastInsertId is asked of the same helper h that ran the insert, since without a set
            // helper each read of Helper makes a new one.
            int id = withKey ? DataConvert.ToInt(this[key]) : (int)h.LastInsertId();
            this[key] = id;
            return id;
        }

        public int Save()
        {
            // Always inserts; it never updates an existing row.
            return Insert();
        }

        public int UpdateByKey()
        {
            string key = KeyName;
            List<string> cols = ColumnsSet(false);
            // If only the key was set, no statement runs and 0 is returned.
            if (cols.Count == 0) return 0;
            List<object> args = cols.Select(c => values[c]).ToList();
            args.Add(this[key]);
            // The key value is the last argument: with name and price set, this gives "set
            // [name]={0},[price]={1} where [id]={2}".
            string sql = "update [" + TableName + "] set " + string.Join(",", cols.Select((c, i) => "[" + c.Trim() + "]={" + i + "}"))
                + " where [" + key + "]={" + cols.Count + "}";
            return Helper.ExecuteNonQuery(sql, args.ToArray());
        }

        /// <summary>
        /// Sets the values of this entity on every row that the condition selects.
        /// </summary>
        public int UpdateByWhere(string where, params object[] args)
        {
            List<string> cols = ColumnsSet(false);
            if (cols.Count == 0) return 0;
            // The caller's arguments keep indexes 0..n-1 for the condition, and the set values are
            // numbered after them. With where "[cat]={0}", one argument and price set, the SQL is
            // "set [price]={1} where [cat]={0}".
            int n = args == null ? 0 : args.Length;
            List<object> all = new List<object>(args ?? new object[0]);
            all.AddRange(cols.Select(c => values[c]));
            string sql = "update [" + TableName + "] set " + string.Join(",", cols.Select((c, i) => "[" + c.Trim() + "]={" + (n + i) + "}")) + " where " + where;
            return Helper.ExecuteNonQuery(sql, all.ToArray());
        }

        public void InsertOrUpdateByKey()
        {
            string key = KeyName;
            // A null key, or one with no matching row, goes to Insert; the check runs a count
            // query first.
            if (this[key] != null && CountByWhere("[" + key + "]={0}", this[key]) > 0)
            {
                UpdateByKey();
            }
            else
            {
                Insert();
            }
        }

        public int DeleteByKey()
        {
            string key = KeyName;
            return Helper.ExecuteNonQuery("delete from [" + TableName + "] where [" + key + "]={0}", this[key]);
        }

        public int DeleteByKey(object key)
        {
            return Helper.ExecuteNonQuery("delete from [" + TableName + "] where [" + KeyName + "]={0}", key);
        }

        public int DeleteByWhere(string where, params object[] args)
        {
            return Helper.ExecuteNonQuery("delete from [" + TableName + "] where " + where, args);
        }
    }
}
