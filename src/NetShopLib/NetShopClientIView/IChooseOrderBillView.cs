using System;
using System.Data;

namespace NetShopClientIView
{
    /// <summary>
    /// The screen choosing orders to add a courier bill for.
    /// </summary>
    public interface IChooseOrderBillView
    {
        void AfterOnLoad(DataTable listShop, Exception ex);
        void AfterBindingGrid(DataTable dt, Exception ex);
    }
}
