/*
 * Maps each of the six RefundStateEnum members to its Chinese description. The single shared
 * Instance is filled once by the private constructor, so no other instance can be made.
 */
using System.Collections.Generic;

namespace NetShop.OperateUtil
{
    public class RefundStateDictionary : Dictionary<RefundStateEnum, string>
    {
        public static readonly RefundStateDictionary Instance = new RefundStateDictionary();

        private RefundStateDictionary()
        {
            Add(RefundStateEnum.WaitSellerAgree, "买家已申请退款，等待卖家同意");
            Add(RefundStateEnum.WaitBuyerReturnGoods, "卖家已同意退款，等待买家退货");
            Add(RefundStateEnum.WaitSellerConfirmGoods, "买家已退货，等待卖家确认收货");
            Add(RefundStateEnum.SellerRefuse, "卖家拒绝退款");
            Add(RefundStateEnum.Closed, "退款关闭");
            Add(RefundStateEnum.Success, "退款成功");
        }
    }
}
