using System.Data;

namespace NetShopClientIView
{
    /// <summary>
    /// A refund in detail: its products, its state and the local remark.
    /// </summary>
    public interface IRefundDetailView
    {
        void BindRefundProducts(DataTable dt);
        /// <summary>
        /// The tables "refundment" (the refund) and "refund_operation" (its operation not sent yet).
        /// </summary>
        void BindRefundRemark(DataSet ds);
        void SetRefundmentInfo(DataRowView row);
        void AfterGetUrl(string url);
    }
}
