using System.Collections.Generic;
using System.Data;

namespace DataUtil
{
    /// <summary>
    /// Kind of store a helper opens. Both were Windows-only engines; here each one is an SQLite file.
    /// </summary>
    public enum DbTypeEnum
    {
        SqlServerCe,
        Access
    }

    /// <summary>
    /// One column of a table, or one value of an entity.
    /// </summary>
    public class Field
    {
        public string FieldName { get; set; }
        public object FieldValue { get; set; }
        public bool AutoIncrease { get; set; }
        public bool IsKey { get; set; }
    }

    /// <summary>
    /// A connection to the store. Without BeginTransaction each statement opens and closes the
    /// connection; between BeginTransaction and Commit/Rollback every statement runs in one transaction.
    /// Arguments fill the {0}, {1}... marks of the SQL as parameters.
    /// </summary>
    public interface IDbHelper
    {
        void BeginTransaction();
        void Commit();
        void Rollback();
        void Close();
        int ExecuteNonQuery(string sql, params object[] args);
        object ExecuteScalar(string sql, params object[] args);
        DataTable ExecuteDataTable(string sql, params object[] args);
        long LastInsertId();
        IList<string> GetDBTables();
        bool IfExistTable(string tableName);
        IList<Field> GetFields(string tableName);
        Field GetField(string tableName, string fieldName);
    }
}
