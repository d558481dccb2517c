using System;
using System.Data;
using NetShopClientDTO;

namespace NetShopClientIView
{
    /// <summary>
    /// The screen extending the receipt time of an order.
    /// </summary>
    public interface IDealyTimeView
    {
        void AfterLoad(DealyTimeDTO dto, Exception ex);
        void Initial(DataTable dtDays, DealyTimeDTO dto, Exception ex);
        void AfterCommit(Exception ex, bool suc);
    }
}
