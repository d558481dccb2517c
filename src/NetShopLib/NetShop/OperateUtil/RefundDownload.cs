using System;
using System.Collections.Generic;
using DataUtil;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace NetShop.OperateUtil
{
    /// <summary>
    /// Takes the platform's refunds of a downloaded order into bill_refundment, each found again by
    /// its code and set anew; the order's products it names take its code. The platform's refund
    /// ("refunds"): id (the refund code), sellerId, tid (the order code), status, goodsStatus,
    /// refundFee, reason, buyerNick, created, items (the names of the products refunded).
    /// </summary>
    public class RefundDownload
    {
        private static readonly Dictionary<string, RefundStateEnum> States = new Dictionary<string, RefundStateEnum>
        {
            { "WAIT_SELLER_AGREE", RefundStateEnum.WaitSellerAgree },
            { "WAIT_BUYER_RETURN_GOODS", RefundStateEnum.WaitBuyerReturnGoods },
            { "WAIT_SELLER_CONFIRM_GOODS", RefundStateEnum.WaitSellerConfirmGoods },
            { "SELLER_REFUSE_BUYER", RefundStateEnum.SellerRefuse },
            { "CLOSED", RefundStateEnum.Closed },
            { "SUCCESS", RefundStateEnum.Success }
        };

        /// <summary>
        /// bill_refundment.goodsStatus of the platform's codes.
        /// </summary>
        private static readonly Dictionary<string, int> GoodsStatus = new Dictionary<string, int>
        {
            { "BUYER_NOT_RECEIVED", 0 }, { "BUYER_RECEIVED", 1 }, { "BUYER_RETURNED_GOODS", 2 }
        };

        /// <summary>
        /// Takes the refunds of the order inside the caller's transaction.
        /// </summary>
        public void Download(IDbHelper helper, string site, Entity shop, int orderId, string orderCode)
        {
            JArray refunds = PlatformApi.Query(site, "refunds", new Dictionary<string, object> { { "sellerId", shop.GetString("sellerId") ?? "" }, { "tid", orderCode } });
            foreach (JObject r in refunds)
            {
                string code = (string)r["id"];
                Entity refund = new Entity("bill_refundment", helper).GetFirstByWhere("bill_order_id={0} and refundCode={1}", orderId, code) ?? new Entity("bill_refundment", helper);
                RefundStateEnum state;
                States.TryGetValue((string)r["status"] ?? "", out state);
                int goodsStatus;
                GoodsStatus.TryGetValue((string)r["goodsStatus"] ?? "", out goodsStatus);
                refund["bill_order_id"] = orderId;
                refund["orderCode"] = orderCode;
                refund["refundCode"] = code;
                refund["refundState"] = (int)state;
                refund["goodsStatus"] = goodsStatus;
                refund["refundFee"] = (decimal?)r["refundFee"] ?? 0;
                refund["reason"] = (string)r["reason"];
                refund["buyerNick"] = (string)r["buyerNick"];
                refund["createTime"] = (DateTime?)r["created"];
                if (refund["id"] == null)
                {
                    refund.Insert();
                }
                else
                {
                    refund.UpdateByKey();
                }
                foreach (JToken name in (JArray)r["items"] ?? new JArray())
                {
                    helper.ExecuteNonQuery("update bill_orderProduct set refundCode={0} where bill_order_id={1} and productName={2}", code, orderId, (string)name);
                }
            }
        }
    }
}
