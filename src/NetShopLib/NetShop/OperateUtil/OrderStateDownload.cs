using System;
using System.Collections.Generic;
using DataUtil;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace NetShop.OperateUtil
{
    /// <summary>
    /// Brings a shop's order states up to date from its platform: the platform's orders of the
    /// shop's seller changed within the date range (fields id = order code, status, modified) set
    /// the state of the same orders here and of their products that are not closed.
    /// </summary>
    public class OrderStateDownload
    {
        internal static readonly Dictionary<string, OrderStatusEnum> TaobaoStates = new Dictionary<string, OrderStatusEnum>
        {
            { "WAIT_BUYER_PAY", OrderStatusEnum.WaitBuyerPay },
            { "WAIT_SELLER_SEND_GOODS", OrderStatusEnum.WaitSellerSend },
            { "WAIT_BUYER_CONFIRM_GOODS", OrderStatusEnum.WaitBuyerConfirm },
            { "TRADE_FINISHED", OrderStatusEnum.Finished },
            { "TRADE_CLOSED", OrderStatusEnum.Closed },
            { "TRADE_CLOSED_BY_TAOBAO", OrderStatusEnum.Closed }
        };

        internal static readonly Dictionary<string, OrderStatusEnum> PaipaiStates = new Dictionary<string, OrderStatusEnum>
        {
            { "DS_WAIT_BUYER_PAY", OrderStatusEnum.WaitBuyerPay },
            { "DS_WAIT_SELLER_DELIVERY", OrderStatusEnum.WaitSellerSend },
            { "DS_WAIT_BUYER_RECEIVE", OrderStatusEnum.WaitBuyerConfirm },
            { "DS_DEAL_END_NORMAL", OrderStatusEnum.Finished },
            { "DS_DEAL_CANCELLED", OrderStatusEnum.Closed }
        };

        /// <summary>
        /// Gives the number of orders whose state was set.
        /// </summary>
        public int UpdateTaoBaoOrder(int shopId, DateTime startDate, DateTime endDate)
        {
            return Update(shopId, SysInfoEnum.TAOBAO, startDate, endDate, TaobaoStates);
        }

        public int UpdatePaipaiOrder(int shopId, DateTime startDate, DateTime endDate)
        {
            return Update(shopId, SysInfoEnum.Paipai, startDate, endDate, PaipaiStates);
        }

        /// <summary>
        /// Sets the states of the shop's orders that the platform changed within the range, by
        /// the platform's status names; an unknown status leaves the order as it is.
        /// </summary>
        protected int Update(int shopId, SysInfoEnum sysInfo, DateTime startDate, DateTime endDate, IDictionary<string, OrderStatusEnum> states)
        {
            Entity shop = new Entity("sys_shop").FindByKey(shopId);
            JArray orders = PlatformApi.Query(SysInfoGetter.GetSysNameByEnum(sysInfo), "orders",
                new Dictionary<string, object> { { "sellerId", shop.GetString("sellerId") ?? "" } });
            int count = 0;
            foreach (JObject o in orders)
            {
                DateTime modified = (DateTime)o["modified"];
                OrderStatusEnum state;
                if (modified < startDate || modified > endDate || !states.TryGetValue((string)o["status"] ?? "", out state)) continue;
                Entity order = new Entity("bill_order").GetFirstByWhere("shopId={0} and orderCode={1}", shopId, (string)o["id"]);
                if (order == null) continue;
                DbUtil.ExecuteSql("update bill_order set state={0}, modifyTime={1} where id={2}", (int)state, DateTime.Now, order.GetInt("id"));
                DbUtil.ExecuteSql("update bill_orderProduct set productState={0} where bill_order_id={1} and productState<>{2}",
                    (int)state, order.GetInt("id"), (int)OrderProductStatusEnum.Closed);
                count++;
            }
            return count;
        }
    }
}
