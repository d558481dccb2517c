using System;
using System.Collections.Generic;
using DataUtil;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace NetShop.OperateUtil
{
    /// <summary>
    /// Downloads one order of a shop from its platform into the order tables: the order (a row
    /// of bill_order found again by its code) with its products (bill_orderProduct). An order
    /// downloaded before keeps what was done to it here; its state and the platform's figures
    /// are set again, and its products that are not closed take the order's state.
    /// The platform's order ("orders"): id (the order code), sellerId, status (the platform's
    /// code), modified (when it last changed, read by OrderStateDownload), complainState,
    /// refundState, buyerNick, buyerMessage, tradeTime, payTime, payment, postFee, receiverName,
    /// receiverDistrict, receiverStreetAddress, receiverZip, receiverPhone, receiverMobile, items
    /// [{productGUID (the id of the platform's product), productName, productSellProperty,
    /// skuOuterCode, photo, price, nums, totalPrice}]. Its refunds come with it (RefundDownload).
    /// </summary>
    public class OrderDownload
    {
        private const int Closed = 4;

        /// <summary>
        /// Downloads the shop's order of the code key; gives its id here.
        /// </summary>
        public int Download(Entity shop, string key)
        {
            int shopId = shop.GetInt("id");
            string site = SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(shop.GetInt("sysId")));
            JObject o = PlatformApi.Get(site, "orders", key);
            if (o == null || (string)o["sellerId"] != shop.GetString("sellerId"))
            {
                throw new InvalidOperationException("平台上没有这个订单: " + key);
            }
            Dictionary<string, OrderStatusEnum> states = site == "Paipai" ? OrderStateDownload.PaipaiStates
                : site == "Amazon" ? NetShop.Synch.Amazon.UpdateAmazonTradeState.AmazonStates : OrderStateDownload.TaobaoStates;
            OrderStatusEnum status;
            int state = states.TryGetValue((string)o["status"] ?? "", out status) ? (int)status : 0;

            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                Entity order = new Entity("bill_order", helper).GetFirstByWhere("shopId={0} and orderCode={1}", shopId, key);
                bool isNew = order == null;
                if (isNew)
                {
                    order = new Entity("bill_order", helper);
                }
                order["shopId"] = shopId;
                order["orderCode"] = key;
                order["state"] = state;
                order["buyerNick"] = (string)o["buyerNick"];
                order["buyerMessage"] = (string)o["buyerMessage"];
                order["tradeTime"] = (DateTime?)o["tradeTime"];
                order["payTime"] = (DateTime?)o["payTime"];
                order["payment"] = (decimal?)o["payment"] ?? 0;
                order["postFee"] = (decimal?)o["postFee"] ?? 0;
                order["receiverName"] = (string)o["receiverName"];
                order["receiverDistrict"] = (string)o["receiverDistrict"];
                order["receiverStreetAddress"] = (string)o["receiverStreetAddress"];
                order["receiverZip"] = (string)o["receiverZip"];
                order["receiverPhone"] = (string)o["receiverPhone"];
                order["receiverMobile"] = (string)o["receiverMobile"];
                order["modifyTime"] = DateTime.Now;
                if (isNew)
                {
                    int orderId = order.Insert();
                    foreach (JObject p in (JArray)o["items"] ?? new JArray())
                    {
                        Entity e = new Entity("bill_orderProduct", helper);
                        e["bill_order_id"] = orderId;
                        e["orderCode"] = key;
                        e["productGUID"] = (string)p["productGUID"];
                        e["productName"] = (string)p["productName"];
                        e["productSellProperty"] = (string)p["productSellProperty"];
                        e["skuOuterCode"] = (string)p["skuOuterCode"];
                        e["photo"] = (string)p["photo"];
                        e["price"] = (decimal?)p["price"] ?? 0;
                        e["nums"] = (int?)p["nums"] ?? 0;
                        e["totalPrice"] = (decimal?)p["totalPrice"] ?? 0;
                        e["curTotalPrice"] = (decimal?)p["totalPrice"] ?? 0;
                        e["productState"] = state;
                        e.Insert();
                    }
                }
                else
                {
                    order.UpdateByKey();
                    helper.ExecuteNonQuery("update bill_orderProduct set productState={0} where bill_order_id={1} and productState<>{2}",
                        state, order.GetInt("id"), Closed);
                }
                new RefundDownload().Download(helper, site, shop, order.GetInt("id"), key);
                helper.Commit();
                return order.GetInt("id");
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }
    }
}
