using System.Data;

namespace NetShopClientDTO
{
    /// <summary>
    /// A refund with the seller's messages to its buyer, and the message being written.
    /// </summary>
    public class RefundMessageDTO : RefundBaseDTO
    {
        /// <summary>
        /// The messages sent (message, operateTime).
        /// </summary>
        public DataTable Messages { get; set; }
        public string Message { get; set; }
    }
}
