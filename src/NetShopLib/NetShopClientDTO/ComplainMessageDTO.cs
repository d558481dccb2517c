using System.Data;

namespace NetShopClientDTO
{
    /// <summary>
    /// A complaint with its messages, and the seller's new message.
    /// </summary>
    public class ComplainMessageDTO
    {
        public int ComplainId { get; set; }
        public string ComplainCode { get; set; }
        public string OrderCode { get; set; }
        public string BuyerNick { get; set; }
        public string ComplainType { get; set; }
        public string ComplainState { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// The messages so far (sender, content, createTime, isUpload), the oldest first.
        /// </summary>
        public DataTable Messages { get; set; }
        public string Message { get; set; }
    }
}
