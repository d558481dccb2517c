namespace NetShopClientDTO
{
    /// <summary>
    /// The complaint list's query (shop, order code) and page, and a new operation on one complaint.
    /// </summary>
    public class ComplainViewDTO
    {
        /// <summary>
        /// 0 for every shop of the user.
        /// </summary>
        public int ShopId { get; set; }
        public string OrderCode { get; set; }
        /// <summary>
        /// The page, from 1; a PageSize of 0 gives every row.
        /// </summary>
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public int ComplainId { get; set; }
        /// <summary>
        /// The seller's message of a new operation.
        /// </summary>
        public string Content { get; set; }
    }
}
