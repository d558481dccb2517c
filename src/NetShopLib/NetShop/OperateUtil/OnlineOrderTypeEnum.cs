namespace NetShop.OperateUtil
{
    /// <summary>
    /// Which orders the order list shows: Standard leaves out the orders with a refund under way,
    /// Refundment shows only those.
    /// </summary>
    public enum OnlineOrderTypeEnum
    {
        Standard = 0,
        Refundment = 1
    }
}
