using System;
using System.Data;
using NetShopClientDTO;

namespace NetShopClientIView
{
    /// <summary>
    /// The screen changing the price of an order.
    /// </summary>
    public interface IEditOrderPriceView
    {
        void AfterLoad(EditOrderPriceDTO dto, DataTable dt);
        void AfterCommit(Exception ex, bool suc);
    }
}
