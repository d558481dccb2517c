namespace NetShop.OperateUtil
{
    /// <summary>
    /// The state of a refund (bill_refundment.refundState). Closed and Success end a refund.
    /// </summary>
    public enum RefundStateEnum
    {
        WaitSellerAgree = 0,
        WaitBuyerReturnGoods = 1,
        WaitSellerConfirmGoods = 2,
        SellerRefuse = 3,
        Closed = 4,
        Success = 5
    }
}
