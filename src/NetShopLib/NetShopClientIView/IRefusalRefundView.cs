using System;
using NetShopClientDTO;

namespace NetShopClientIView
{
    /// <summary>
    /// Refusing a refund with a reason.
    /// </summary>
    public interface IRefusalRefundView
    {
        void AfterLoad(RefusalRefundDTO dto, Exception ex);
        void AfterCommit(Exception ex, bool suc);
        void AfterGetSystemId(int sysId);
    }
}
