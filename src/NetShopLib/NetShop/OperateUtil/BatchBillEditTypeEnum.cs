namespace NetShop.OperateUtil
{
    /// <summary>
    /// What a batch edit of orders changes: the seller's remark or the seller's message.
    /// </summary>
    public enum BatchBillEditTypeEnum
    {
        Remark,
        SellerMessage
    }
}
