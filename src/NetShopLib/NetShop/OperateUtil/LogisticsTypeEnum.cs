namespace NetShop.OperateUtil
{
    /// <summary>
    /// How an order is sent (bill_order.shippingType).
    /// </summary>
    public enum LogisticsTypeEnum
    {
        None = 0,
        SellerFree = 1,
        Post = 2,
        Express = 3,
        EMS = 4,
        Amazon = 8
    }
}
