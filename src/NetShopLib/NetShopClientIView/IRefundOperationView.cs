/*
 * Callbacks giving the refund agreement screen its refund, a system id, and the commit's result or
 * exception.
 */
using System;
using NetShopClientDTO;

namespace NetShopClientIView
{
    /// <summary>
    /// Agreeing to a refund.
    /// </summary>
    public interface IRefundOperationView
    {
        void AfterCommit(Exception ex, bool suc);
        void AfterLoad(RefundOperationDTO dto, Exception ex);
        void AfterGetSystemId(int sysId);
    }
}
