namespace NetShopClientDTO
{
    /// <summary>
    /// The price of one order: its postage and what the buyer pays.
    /// </summary>
    public class EditOrderPriceDTO
    {
        public int OrderId { get; set; }
        public string OrderCode { get; set; }
        public string BuyerNick { get; set; }
        public decimal PostFee { get; set; }
        public decimal Payment { get; set; }
    }
}
