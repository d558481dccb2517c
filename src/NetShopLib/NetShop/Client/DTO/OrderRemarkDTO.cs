namespace NetShop.Client.DTO
{
    /// <summary>
    /// The seller's remark on one order.
    /// </summary>
    public class OrderRemarkDTO
    {
        public int OrderId { get; set; }
        public string OrderCode { get; set; }
        public int ShopId { get; set; }
        public string BuyerNick { get; set; }
        public string Remark { get; set; }
    }
}
