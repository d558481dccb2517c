/*
 * Gives each presenter refund state the number of its NetShop namesake, so casting it to the
 * NetShop enum keeps the state; RefundStateDictionary's indexer relies on this to fetch the
 * NetShop text.
 */
namespace OperateUtil
{
    /// <summary>
    /// The presenters' name for NetShop.OperateUtil.RefundStateEnum: the same states.
    /// </summary>
    public enum RefundStateEnum
    {
        WaitSellerAgree = (int)NetShop.OperateUtil.RefundStateEnum.WaitSellerAgree,
        WaitBuyerReturnGoods = (int)NetShop.OperateUtil.RefundStateEnum.WaitBuyerReturnGoods,
        WaitSellerConfirmGoods = (int)NetShop.OperateUtil.RefundStateEnum.WaitSellerConfirmGoods,
        SellerRefuse = (int)NetShop.OperateUtil.RefundStateEnum.SellerRefuse,
        Closed = (int)NetShop.OperateUtil.RefundStateEnum.Closed,
        Success = (int)NetShop.OperateUtil.RefundStateEnum.Success
    }
}
