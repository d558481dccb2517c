using System;
using System.Collections.Generic;
using NetShop.OperateUtil;
using NetShopEngine;

namespace NetShop.Synch.Amazon
{
    /// <summary>
    /// Brings an Amazon shop's order states up to date, by Amazon's order status names.
    /// </summary>
    public class UpdateAmazonTradeState : OrderStateDownload
    {
        internal static readonly Dictionary<string, OrderStatusEnum> AmazonStates = new Dictionary<string, OrderStatusEnum>
        {
            { "Pending", OrderStatusEnum.WaitBuyerPay },
            { "Unshipped", OrderStatusEnum.WaitSellerSend },
            { "PartiallyShipped", OrderStatusEnum.WaitSellerSend },
            { "Shipped", OrderStatusEnum.WaitBuyerConfirm },
            { "Canceled", OrderStatusEnum.Closed }
        };

        /// <summary>
        /// Gives the number of orders whose state was set.
        /// </summary>
        public int UpdateAmazonOrder(int shopId, DateTime startDate, DateTime endDate)
        {
            return Update(shopId, SysInfoEnum.AMAZON, startDate, endDate, AmazonStates);
        }
    }
}
