/*
 * Gives each presenter order product state the number of its NetShop namesake, so casting it to
 * the NetShop enum keeps the state, as OrderProductStatusDictionary's indexer relies on.
 */
namespace OperateUtil
{
    /// <summary>
    /// The presenters' name for NetShop.OperateUtil.OrderProductStatusEnum: the same states.
    /// </summary>
    public enum OrderProductStatusEnum
    {
        WaitBuyerPay = (int)NetShop.OperateUtil.OrderProductStatusEnum.WaitBuyerPay,
        WaitSellerSend = (int)NetShop.OperateUtil.OrderProductStatusEnum.WaitSellerSend,
        WaitBuyerConfirm = (int)NetShop.OperateUtil.OrderProductStatusEnum.WaitBuyerConfirm,
        Finished = (int)NetShop.OperateUtil.OrderProductStatusEnum.Finished,
        Closed = (int)NetShop.OperateUtil.OrderProductStatusEnum.Closed
    }
}
