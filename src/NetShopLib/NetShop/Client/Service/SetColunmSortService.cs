using System;
using System.Data;
using DataUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Which columns a grid shows and in what order: a grid (sys_gridView) is known by its
    /// control and form name, its columns (sys_gridViewColumn) carry isSelect and sortIndex.
    /// </summary>
    public class SetColunmSortService : BaseService
    {
        private const string OfGrid = "gridViewId in (select id from sys_gridView where controlName={0} and fileName={1})";

        /// <summary>
        /// Every column of the grid, in the order they were defined.
        /// </summary>
        public DataTable GetSortColunms(string controlName, string fileName)
        {
            return DbUtil.FindDtBySql("select * from sys_gridViewColumn where " + OfGrid + " order by id", controlName, fileName);
        }

        /// <summary>
        /// The shown columns of the grid, in their order.
        /// </summary>
        public DataTable GetSelectSortColunms(string controlName, string fileName)
        {
            return DbUtil.FindDtBySql("select * from sys_gridViewColumn where isSelect=1 and " + OfGrid + " order by sortIndex", controlName, fileName);
        }

        /// <summary>
        /// The grid shows the given columns (by name) in the given order, and no others.
        /// </summary>
        public void Save(string[] str, int gridViewId)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                helper.ExecuteNonQuery("update sys_gridViewColumn set isSelect=0 where gridViewId={0}", gridViewId);
                for (int i = 0; i < str.Length; i++)
                {
                    helper.ExecuteNonQuery("update sys_gridViewColumn set isSelect=1, sortIndex={0} where gridViewId={1} and columnName={2}", i, gridViewId, str[i]);
                }
                helper.Commit();
            }
            catch (Exception)
            {
                helper.Rollback();
                throw;
            }
        }
    }
}
