using System;
using NetShopClientDTO;

namespace NetShopClientIView
{
    /// <summary>
    /// A message to the buyer of a refund.
    /// </summary>
    public interface IRefundMessageView
    {
        void AfterCommit(Exception ex, bool suc);
        void AfterLoad(RefundMessageDTO dto, Exception ex);
        void AfterGetSystemId(int sysId);
    }
}
