using System;
using System.Data;
using NetShopClientDTO;

namespace NetShopClientIView
{
    /// <summary>
    /// The screen closing the trade of an order.
    /// </summary>
    public interface ICloseOrderProductView
    {
        void AfterLoad(CloseOrderProductDTO dto, DataTable orderTraderProduct, DataTable orderProduct, DataTable dtReason, Exception ex);
        void AfterCommit(Exception ex, bool suc);
    }
}
