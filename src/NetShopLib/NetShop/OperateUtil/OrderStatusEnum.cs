namespace NetShop.OperateUtil
{
    /// <summary>
    /// The state of an order (bill_order.state).
    /// </summary>
    public enum OrderStatusEnum
    {
        WaitBuyerPay = 0,
        WaitSellerSend = 1,
        WaitBuyerConfirm = 2,
        Finished = 3,
        Closed = 4
    }
}
