/*
 * Callbacks through which the complaint list's presenter gives the view its shops, pages of
 * complaints with their total, an order's products, and the results of deletes and new operations.
 */
using System.Data;

namespace NetShopClientIView
{
    /// <summary>
    /// The complaint list.
    /// </summary>
    public interface IComplainViewView
    {
        void AfterLoad(DataTable dt, int count);
        void AfterBindShop(DataTable dt);
        void AfterBindGridView(DataTable dt, int count);
        void AfterChangePage(DataTable dt, int count);
        void AfterBindOrderProduct(DataTable dt);
        void AfterDelData(string result);
        void AfterbindComplainButton(bool newVisible, bool callHistoryVisible);
        void AfterNewComplainOperation(bool result);
    }
}
