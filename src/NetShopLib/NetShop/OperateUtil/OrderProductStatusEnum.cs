namespace NetShop.OperateUtil
{
    /// <summary>
    /// The state of one product of an order (bill_orderProduct.productState).
    /// </summary>
    public enum OrderProductStatusEnum
    {
        WaitBuyerPay = 0,
        WaitSellerSend = 1,
        WaitBuyerConfirm = 2,
        Finished = 3,
        Closed = 4
    }
}
