using System;
using DataUtil;
using NetShop.Client.Service;
using NetShop.OperateUtil;

namespace NetShopClientService
{
    /// <summary>
    /// What the seller's operations on one order share (closing, extending the receipt time,
    /// changing the price): an operation changes the order only in the state it is for, and its
    /// upload to the shop is queued on demand.
    /// </summary>
    public class OrderOperationService : BaseService
    {
        /// <summary>
        /// Changes the order in one transaction when it is in the state, saves it with the time of
        /// the change and, when asked, queues the operation's upload; false, and nothing changed,
        /// when the order is in another state.
        /// </summary>
        protected static bool ChangeOrder(int orderId, OrderStatusEnum state, string dataOperateCode, bool isUpload, Action<IDbHelper, Entity> change)
        {
            return InTransaction(helper =>
            {
                Entity order = new Entity("bill_order", helper).FindByKey(orderId);
                if (OrderStatusGetter.GetOrderStatus(order["state"]) != state)
                {
                    return false;
                }
                change(helper, order);
                order["modifyTime"] = DateTime.Now;
                order.UpdateByKey();
                if (isUpload) OrderUploadTask.Add(helper, order, dataOperateCode, orderId);
                return true;
            });
        }
    }
}
