/*
 * Gives the shown name of each order state from one shared dictionary filled once with all five
 * states; a number outside 0 to 4 cast to the enum has no entry.
 */
using System.Collections.Generic;

namespace NetShop.OperateUtil
{
    /// <summary>
    /// The shown names of the order states.
    /// </summary>
    public class OrderStateDictionary : Dictionary<OrderStatusEnum, string>
    {
        public static readonly OrderStateDictionary Instance = new OrderStateDictionary();

        private OrderStateDictionary()
        {
            Add(OrderStatusEnum.WaitBuyerPay, "等待买家付款");
            Add(OrderStatusEnum.WaitSellerSend, "等待卖家发货");
            Add(OrderStatusEnum.WaitBuyerConfirm, "等待买家收货");
            Add(OrderStatusEnum.Finished, "交易成功");
            Add(OrderStatusEnum.Closed, "交易关闭");
        }
    }
}
