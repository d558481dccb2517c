namespace NetShopClientDTO
{
    /// <summary>
    /// The refund that a refund screen answers: the refund's own values, which agreeing,
    /// refusing and writing a message all show.
    /// </summary>
    public class RefundBaseDTO
    {
        public int RefundmentId { get; set; }
        public int ShopId { get; set; }
        public string OrderCode { get; set; }
        public string RefundCode { get; set; }
        public string BuyerNick { get; set; }
        public decimal RefundFee { get; set; }
        public string Reason { get; set; }
    }
}
