namespace NetShopClientDTO
{
    /// <summary>
    /// Refusing a refund with the seller's reason.
    /// </summary>
    public class RefusalRefundDTO
    {
        public int RefundmentId { get; set; }
        public int ShopId { get; set; }
        public string OrderCode { get; set; }
        public string RefundCode { get; set; }
        public string BuyerNick { get; set; }
        public decimal RefundFee { get; set; }
        public string Reason { get; set; }
        public int RefundState { get; set; }
        public string RefuseReason { get; set; }
    }
}
