namespace NetShopClientDTO
{
    /// <summary>
    /// Refusing a refund with the seller's reason.
    /// </summary>
    public class RefusalRefundDTO : RefundBaseDTO
    {
        public int RefundState { get; set; }
        public string RefuseReason { get; set; }
    }
}
