/*
 * Callbacks through which the order list's presenter gives the view its shops, columns and sort,
 * pages of orders with the page count, and an order's detail link or complaint number.
 */
using System.Data;

namespace NetShopClientIView
{
    /// <summary>
    /// The order list screen.
    /// </summary>
    public interface IOrderListView
    {
        void AfterOnLoad(DataTable dtShoplist, DataTable dtColunmlist, DataTable sortColumn);
        void AfterBindingGrid(DataTable dt);
        void AfterChangePageCount(int pageCount);
        void AfterCheckOrderDetail(string url, int shopId);
        void AfterChangeButtonState(int sysId);
        void AfterRefresh(DataTable dt);
        void AfterClickAleadyComplaint(string complaintNo);
    }
}
