namespace NetShopClientDTO
{
    /// <summary>
    /// Closing the trade of an order, or of some of its products.
    /// </summary>
    public class CloseOrderProductDTO
    {
        public int OrderId { get; set; }
        public string OrderCode { get; set; }
        public string BuyerNick { get; set; }
        public decimal Payment { get; set; }
        /// <summary>
        /// The reason: a name of the dictionary "gbyy".
        /// </summary>
        public string Reason { get; set; }
    }
}
