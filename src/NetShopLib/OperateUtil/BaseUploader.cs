using System;
using DataUtil;
using NetShop.OperateUtil;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace OperateUtil
{
    /// <summary>
    /// Sends products and the operations on orders to a shop's platform. A product is a record of
    /// the platform's collection "items", keyed by the online id that the product keeps
    /// (sp_item.onLineKey); each operation on an order is a record of its own collection
    /// (remarks, ratings, shipments, prices, closes, delays), keyed by the order code; the answers
    /// to refunds and complaints change the platform's records of them. What the platform refuses
    /// comes back as the exception of its message.
    /// </summary>
    public class BaseUploader
    {
        public BaseUploader(SysInfoEnum sysInfo)
        {
            SysInfo = sysInfo;
        }

        public SysInfoEnum SysInfo { get; private set; }

        private string Site
        {
            get { return SysInfoGetter.GetSysNameByEnum(SysInfo); }
        }

        /// <summary>
        /// Sends the product row or the order row with the operation.
        /// </summary>
        public void Upload(Entity shop, ContentTypeEnum contentType, DataOpeType dataOpeType, Entity entity, string detailUrl, int operateId)
        {
            if (entity == null)
            {
                throw new ArgumentException("上传的数据已在本地删除");
            }
            if (contentType == ContentTypeEnum.Product)
            {
                UploadItem(shop, dataOpeType.Code, entity.GetInt("id"));
            }
            else if (contentType == ContentTypeEnum.OrderInfo && dataOpeType.Code.StartsWith("refund_"))
            {
                UploadRefundOperation(shop, dataOpeType.Code, operateId);
            }
            else if (contentType == ContentTypeEnum.Complain)
            {
                UploadComplainOperation(shop, dataOpeType.Code, entity, operateId);
            }
            else if (contentType == ContentTypeEnum.OrderInfo)
            {
                UploadOrderOperation(shop, dataOpeType.Code, entity);
            }
            else
            {
                throw new NotSupportedException("不支持上传这类数据: " + contentType);
            }
        }

        /// <summary>
        /// A new product is added and keeps the id the platform gives it; a change, putting on
        /// sale and into stock change the platform's record of that id.
        /// </summary>
        private void UploadItem(Entity shop, string code, int itemId)
        {
            Entity item = new Entity("sp_item").FindByKey(itemId);
            string onLineKey = item.GetString("onLineKey");
            if (code == "product_add")
            {
                JObject record = ItemRecord(shop, item);
                if (!string.IsNullOrEmpty(onLineKey))
                {
                    record["id"] = onLineKey;
                }
                JObject saved = PlatformApi.Post(Site, "items", record);
                DbUtil.ExecuteSql("update sp_item set onLineKey={0} where id={1}", (string)saved["id"], itemId);
                return;
            }
            if (string.IsNullOrEmpty(onLineKey))
            {
                throw new InvalidOperationException("商品【" + item.GetString("name") + "】还没有上传到网店");
            }
            JObject fields;
            if (code == "product_update")
            {
                fields = ItemRecord(shop, item);
            }
            else if (code == "product_onsale" || code == "product_instock")
            {
                fields = new JObject { { "status", code == "product_onsale" ? "onsale" : "instock" } };
            }
            else
            {
                throw new NotSupportedException("不支持的商品操作: " + code);
            }
            PlatformApi.Put(Site, "items", onLineKey, fields);
        }

        private static JObject ItemRecord(Entity shop, Entity item)
        {
            return new JObject
            {
                { "sellerId", shop.GetString("sellerId") },
                { "name", item.GetString("name") },
                { "code", item.GetString("code") },
                { "price", item.GetDecimal("price") },
                { "nums", item.GetInt("nums") },
                { "status", item.GetInt("state") == (int)ProductStateEnum.出售中 ? "onsale" : "instock" },
                { "content", DbUtil.GetStringBySql("select content from sp_itemContent where itemId={0}", item.GetInt("id")) ?? "" }
            };
        }

        /// <summary>
        /// The operation as the order row holds it now (a rating: the order's last).
        /// </summary>
        private void UploadOrderOperation(Entity shop, string code, Entity order)
        {
            string orderCode = order.GetString("orderCode");
            JObject record = new JObject { { "id", orderCode }, { "tid", orderCode }, { "sellerId", shop.GetString("sellerId") } };
            string collection;
            switch (code)
            {
                case "order_remark":
                    collection = "remarks";
                    record["memo"] = order.GetString("orderRemark");
                    break;
                case "order_appraise":
                    collection = "ratings";
                    Entity rating = new Entity("bill_appraise").GetFirstByWhere("bill_order_id={0} order by id desc", order.GetInt("id"));
                    record["result"] = rating == null ? null : rating.GetString("appraiseLevel");
                    record["content"] = rating == null ? null : rating.GetString("content");
                    break;
                case "order_delivery":
                    collection = "shipments";
                    record["companyName"] = order.GetString("logisticsCompany");
                    record["outSid"] = order.GetString("logisticsNo");
                    break;
                case "order_price":
                    collection = "prices";
                    record["payment"] = order.GetDecimal("payment");
                    record["postFee"] = order.GetDecimal("postFee");
                    break;
                case "order_close":
                    collection = "closes";
                    record["reason"] = order.GetString("closeReason");
                    break;
                case "order_delay":
                    collection = "delays";
                    record["receiveEndTime"] = order.GetDateTime("receiveEndTime");
                    break;
                default:
                    throw new NotSupportedException("不支持的订单操作: " + code);
            }
            PlatformApi.Post(Site, collection, record);
        }

        /// <summary>
        /// The seller's answer to a refund (bill_refundOperation of the id) on the platform's
        /// record of the refund ("refunds", keyed by the refund code): an agreement sets its status
        /// (waiting for the goods at the address given, or done), a refusal sets it with the
        /// reason; a message of the answer joins the record's messages.
        /// </summary>
        private void UploadRefundOperation(Entity shop, string code, int operateId)
        {
            Entity op = new Entity("bill_refundOperation").FindByKey(operateId);
            if (op == null)
            {
                throw new ArgumentException("上传的数据已在本地删除");
            }
            string refundCode = op.GetString("refundCode");
            JObject refund = PlatformApi.Get(Site, "refunds", refundCode);
            if (refund == null)
            {
                throw new InvalidOperationException("网店上没有这个退款: " + refundCode);
            }
            JObject fields = new JObject();
            if (code == "refund_agree")
            {
                int addressId = op.GetInt("deliveryAddressId");
                fields["status"] = addressId > 0 ? "WAIT_BUYER_RETURN_GOODS" : "SUCCESS";
                if (addressId > 0)
                {
                    fields["address"] = new NetShop.Client.Service.DeliveryAddressService().GetDetailAddressInfo(addressId);
                }
            }
            else if (code == "refund_refuse")
            {
                fields["status"] = "SELLER_REFUSE_BUYER";
                fields["refuseReason"] = op.GetString("refuseReason");
            }
            else if (code != "refund_message")
            {
                throw new NotSupportedException("不支持的退款操作: " + code);
            }
            if (!string.IsNullOrEmpty(op.GetString("message")))
            {
                fields["messages"] = WithMessage(refund, shop, op.GetString("message"));
            }
            PlatformApi.Put(Site, "refunds", refundCode, fields);
        }

        /// <summary>
        /// A complaint filed here becomes a record of the platform's "complains" and takes the code
        /// the platform gives it; a seller's message (bill_complainMessage of the id) joins the
        /// messages of the platform's record.
        /// </summary>
        private void UploadComplainOperation(Entity shop, string code, Entity complain, int operateId)
        {
            string complainCode = complain.GetString("complainCode");
            if (code == "complain_add")
            {
                JObject record = new JObject
                {
                    { "sellerId", shop.GetString("sellerId") },
                    { "tid", complain.GetString("orderCode") },
                    { "buyerNick", complain.GetString("buyerNick") },
                    { "type", complain.GetString("complainType") },
                    { "typeValue", complain.GetInt("complainTypeValue") },
                    { "status", complain.GetString("complainState") },
                    { "content", complain.GetString("content") },
                    { "created", DateTime.Now }
                };
                if (!string.IsNullOrEmpty(complainCode))
                {
                    record["id"] = complainCode;
                }
                JObject saved = PlatformApi.Post(Site, "complains", record);
                DbUtil.ExecuteSql("update bill_complain set complainCode={0} where id={1}", (string)saved["id"], complain.GetInt("id"));
                return;
            }
            if (code != "complain_message")
            {
                throw new NotSupportedException("不支持的投诉操作: " + code);
            }
            Entity message = new Entity("bill_complainMessage").FindByKey(operateId);
            JObject online = string.IsNullOrEmpty(complainCode) ? null : PlatformApi.Get(Site, "complains", complainCode);
            if (message == null || online == null)
            {
                throw new InvalidOperationException(message == null ? "上传的数据已在本地删除" : "投诉还没有上传到网店");
            }
            PlatformApi.Put(Site, "complains", complainCode, new JObject { { "messages", WithMessage(online, shop, message.GetString("content")) } });
        }

        /// <summary>
        /// The record's messages with the seller's new one.
        /// </summary>
        private static JArray WithMessage(JObject record, Entity shop, string content)
        {
            JArray messages = (JArray)record["messages"] ?? new JArray();
            messages.Add(new JObject { { "sender", shop.GetString("sellerId") }, { "content", content }, { "created", DateTime.Now } });
            return messages;
        }
    }
}
