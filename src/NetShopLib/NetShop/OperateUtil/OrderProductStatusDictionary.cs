/*
 * Gives the shown name of each state of an order's product from one shared dictionary filled once;
 * the five names match those of the order states, value for value.
 */
using System.Collections.Generic;

namespace NetShop.OperateUtil
{
    /// <summary>
    /// The shown names of the order product states.
    /// </summary>
    public class OrderProductStatusDictionary : Dictionary<OrderProductStatusEnum, string>
    {
        public static readonly OrderProductStatusDictionary Instance = new OrderProductStatusDictionary();

        /// <summary>
        /// Private, so Instance is the only one.
        /// </summary>
        private OrderProductStatusDictionary()
        {
            Add(OrderProductStatusEnum.WaitBuyerPay, "等待买家付款");
            Add(OrderProductStatusEnum.WaitSellerSend, "等待卖家发货");
            Add(OrderProductStatusEnum.WaitBuyerConfirm, "等待买家收货");
            Add(OrderProductStatusEnum.Finished, "交易成功");
            Add(OrderProductStatusEnum.Closed, "交易关闭");
        }
    }
}
