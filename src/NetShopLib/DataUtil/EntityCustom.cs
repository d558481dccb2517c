using System.Collections.Generic;
using System.Data;

namespace DataUtil
{
    /// <summary>
    /// A row of any query: the values of a select over one or several tables.
    /// </summary>
    public class EntityCustom : Entity
    {
        public EntityCustom()
        {
        }

        public EntityCustom(string tableName) : base(tableName)
        {
        }

        public EntityCustom(string tableName, IDbHelper helper) : base(tableName, helper)
        {
        }

        public IList<EntityCustom> FindBySql(string sql, params object[] args)
        {
            return ToList<EntityCustom>(FindDtBySql(sql, args));
        }

        /// <summary>
        /// One page of the query's rows; pageIndex starts at 1.
        /// </summary>
        public IList<EntityCustom> FindBySql(string sql, int pageIndex, int pageSize)
        {
            if (pageIndex < 1) pageIndex = 1;
            return FindBySql("select * from (" + sql + ") limit {0} offset {1}", pageSize, (pageIndex - 1) * pageSize);
        }

        /// <summary>
        /// The same values as a row of the given table.
        /// </summary>
        public Entity ToEntity(string tableName)
        {
            Entity e = new Entity(tableName);
            foreach (Field f in Fields) e[f.FieldName] = f.FieldValue;
            return e;
        }

        public DataTable FindDtBySql(string sql, params object[] args)
        {
            return Helper.ExecuteDataTable(sql, args);
        }
    }
}
