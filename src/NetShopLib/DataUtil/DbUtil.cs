/*
 * Hands out database helpers bound to the configured store file and wraps one-shot queries on it.
 * Each DbUtil call gets a fresh helper from the factory, so separate calls share no transaction.
 * ConnectValuesWithComma builds comma-separated value lists, optionally wrapping each value in
 * SQL-style single quotes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CommonUtil;

namespace DataUtil
{
    /// <summary>
    /// How ConnectValuesWithComma wraps each value.
    /// </summary>
    public enum WrapCharType
    {
        NoWrap,
        SingleQuote
    }

    /// <summary>
    /// Hands out helpers on the program's database, or on another store file.
    /// </summary>
    public static class DbHelperFactory
    {
        public static IDbHelper GetDbHelper()
        {
            // The path comes from AppConfig.SqlServerCe_Conn, so a value set there at run time is
            // picked up by every later call.
            return new SqliteDbHelper(AppConfig.SqlServerCe_Conn);
        }

        public static IDbHelper GetDbHelper(DbTypeEnum dbType, string conn)
        {
            return new SqliteDbHelper(conn);
        }

        /// <summary>
        /// Creates the program's database from Data\schema.sql when the file is missing.
        /// </summary>
        public static void CreateDatabaseIfMissing()
        {
            string dbFile = AppConfig.SqlServerCe_Conn;
            // An existing file is left untouched, even if its tables differ from the schema
            // script.
            if (File.Exists(dbFile)) return;
            SqliteDbHelper.CreateDatabase(dbFile, Path.Combine(AppConfig.CurrentDomainDirectory, "Data", "schema.sql"));
        }
    }

    /// <summary>
    /// Runs SQL on the program's database.
    /// </summary>
    public static class DbUtil
    {
        public static IList<EntityCustom> FindBySql(string sql, params object[] args)
        {
            return new EntityCustom().FindBySql(sql, args);
        }

        public static DataTable FindDtBySql(string sql, params object[] args)
        {
            return DbHelperFactory.GetDbHelper().ExecuteDataTable(sql, args);
        }

        public static int GetIntBySql(string sql, params object[] args)
        {
            // No row, a null or a non-numeric result gives 0.
            return DataConvert.ToInt(DbHelperFactory.GetDbHelper().ExecuteScalar(sql, args));
        }

        public static string GetStringBySql(string sql, params object[] args)
        {
            object value = DbHelperFactory.GetDbHelper().ExecuteScalar(sql, args);
            // Gives null for no row or a database null, so callers can tell those apart from an
            // empty string.
            return value == null || value == DBNull.Value ? null : value.ToString();
        }

        public static int ExecuteSql(string sql, params object[] args)
        {
            return DbHelperFactory.GetDbHelper().ExecuteNonQuery(sql, args);
        }

        public static string ConnectValuesWithComma(IEnumerable values)
        {
            return ConnectValuesWithComma(values, WrapCharType.NoWrap);
        }

        public static string ConnectValuesWithComma(IEnumerable values, WrapCharType wrap)
        {
            List<string> parts = new List<string>();
            foreach (object v in values) parts.Add(Wrap(v, wrap));
            return string.Join(",", parts);
        }

        public static string ConnectValuesWithComma<T>(IEnumerable<T> entities, string fieldName) where T : Entity
        {
            return ConnectValuesWithComma(entities, fieldName, WrapCharType.NoWrap, false);
        }

        /// <summary>
        /// The values of one field of the entities, joined by commas; distinct drops repeated values.
        /// </summary>
        public static string ConnectValuesWithComma<T>(IEnumerable<T> entities, string fieldName, WrapCharType wrap, bool distinct) where T : Entity
        {
            // Values are compared after wrapping, so distinct treats 5 and "5" as the same value.
            IEnumerable<string> parts = entities.Select(e => Wrap(e[fieldName], wrap));
            if (distinct) parts = parts.Distinct();
            return string.Join(",", parts);
        }

        private static string Wrap(object value, WrapCharType wrap)
        {
            string s = Convert.ToString(value);
            // Inner quotes are doubled and null becomes empty text: O'Neil gives 'O''Neil' and
            // null gives ''.
            return wrap == WrapCharType.SingleQuote ? "'" + s.Replace("'", "''") + "'" : s;
        }
    }
}
