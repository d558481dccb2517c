using CommonUtil;

namespace NetShop.OperateUtil
{
    public static class OrderStatusGetter
    {
        /// <summary>
        /// The order state of a column value.
        /// </summary>
        public static OrderStatusEnum GetOrderStatus(object state)
        {
            return (OrderStatusEnum)DataConvert.ToInt(state);
        }
    }
}
