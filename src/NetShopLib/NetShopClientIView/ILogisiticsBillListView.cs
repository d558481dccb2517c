using System;
using System.Data;
using DataUtil;

namespace NetShopClientIView
{
    /// <summary>
    /// The courier-bill list.
    /// </summary>
    public interface ILogisiticsBillListView
    {
        /// <summary>
        /// The shops, the shown columns in their order, and every column of the grid.
        /// </summary>
        void AfterOnLoad(DataTable shopListDt, DataTable sortDt, DataTable gridViewColumnDt, Exception ex);
        void AfterDeleteBills(Exception ex);
        void AfterBindingGrid(DataTable dt, Exception ex);
        void AfterRefresh(Entity ec, Exception ex);
        void AfterChangePage(DataTable dt, Exception ex);
        void AfterChangePageCount(int count, Exception ex);
    }
}
