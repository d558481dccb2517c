using System.Data;

namespace NetShopClientDTO
{
    /// <summary>
    /// A refund with the seller's messages to its buyer, and the message being written.
    /// </summary>
    public class RefundMessageDTO
    {
        public int RefundmentId { get; set; }
        public int ShopId { get; set; }
        public string OrderCode { get; set; }
        public string RefundCode { get; set; }
        public string BuyerNick { get; set; }
        public decimal RefundFee { get; set; }
        public string Reason { get; set; }
        /// <summary>
        /// The messages sent (message, operateTime).
        /// </summary>
        public DataTable Messages { get; set; }
        public string Message { get; set; }
    }
}
