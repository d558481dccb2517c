namespace NetShop.OperateUtil
{
    /// <summary>
    /// How the buyer paid (bill_order.payAcountType).
    /// </summary>
    public enum PayAcountTypeEnum
    {
        Alipay = 0,
        Tenpay = 1,
        Baifubao = 2,
        CashOnDelivery = 3
    }
}
