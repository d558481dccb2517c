using System;
using System.Collections.Generic;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Queues an operation on an order for upload to its shop: one sys_uploadTaskDetail row
    /// waiting to be uploaded, which the uploader reads later.
    /// </summary>
    public static class OrderUploadTask
    {
        /// <summary>
        /// The content type of orders in the task tables (NetShopEngine.ContentTypeEnum.OrderInfo).
        /// </summary>
        public const int OrderContentType = 2;

        /// <summary>
        /// The content type of complaints in the task tables (NetShopEngine.ContentTypeEnum.Complain).
        /// </summary>
        public const int ComplainContentType = 3;

        public const string Remark = "order_remark";
        public const string Appraise = "order_appraise";
        public const string Delivery = "order_delivery";
        public const string Price = "order_price";
        public const string Close = "order_close";
        public const string Delay = "order_delay";
        public const string RefundAgree = "refund_agree";
        public const string RefundRefuse = "refund_refuse";
        public const string RefundMessage = "refund_message";
        public const string Complain = "complain_add";
        public const string ComplainMessage = "complain_message";

        /// <summary>
        /// Each operation code with its value (dataOperateValue) and shown name.
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<int, string>> Operations = new Dictionary<string, KeyValuePair<int, string>>
        {
            { Remark, new KeyValuePair<int, string>(1, "修改备注") },
            { Appraise, new KeyValuePair<int, string>(2, "评价") },
            { Delivery, new KeyValuePair<int, string>(3, "发货") },
            { Price, new KeyValuePair<int, string>(4, "修改价格") },
            { Close, new KeyValuePair<int, string>(5, "关闭交易") },
            { Delay, new KeyValuePair<int, string>(6, "延长收货时间") },
            { RefundAgree, new KeyValuePair<int, string>(7, "同意退款") },
            { RefundRefuse, new KeyValuePair<int, string>(8, "拒绝退款") },
            { RefundMessage, new KeyValuePair<int, string>(9, "退款留言") },
            { Complain, new KeyValuePair<int, string>(1, "投诉") },
            { ComplainMessage, new KeyValuePair<int, string>(2, "投诉留言") }
        };

        /// <summary>
        /// The record waiting to be uploaded for an operation on the order.
        /// </summary>
        public static WaitUploadDataDTO NewData(Entity order, string dataOperateCode, int operateId)
        {
            return new WaitUploadDataDTO
            {
                ShopId = order.GetInt("shopId"),
                ContentType = OrderContentType,
                UploadEntityId = order.GetInt("id"),
                OperateId = operateId,
                DataOperateCode = dataOperateCode,
                DataName = "订单 " + order.GetString("orderCode"),
                OperateName = Operations[dataOperateCode].Value
            };
        }

        /// <summary>
        /// Queues an operation on the order; gives the task's id.
        /// </summary>
        public static int Add(IDbHelper helper, Entity order, string dataOperateCode, int operateId)
        {
            return Add(helper, NewData(order, dataOperateCode, operateId));
        }

        /// <summary>
        /// Queues an operation on the complaint (bill_complain): filing it, or a message (operateId
        /// the bill_complainMessage row); gives the task's id.
        /// </summary>
        public static int AddComplain(IDbHelper helper, Entity complain, string dataOperateCode, int operateId)
        {
            return Add(helper, new WaitUploadDataDTO
            {
                ShopId = complain.GetInt("shopId"),
                ContentType = ComplainContentType,
                UploadEntityId = complain.GetInt("id"),
                OperateId = operateId,
                DataOperateCode = dataOperateCode,
                DataName = "订单 " + complain.GetString("orderCode") + " 的投诉",
                OperateName = Operations[dataOperateCode].Value
            });
        }

        /// <summary>
        /// Queues a record waiting to be uploaded; gives the task's id.
        /// </summary>
        public static int Add(IDbHelper helper, WaitUploadDataDTO data)
        {
            Entity task = new Entity("sys_uploadTaskDetail", helper);
            task["shopId"] = data.ShopId;
            task["contentType"] = data.ContentType;
            task["dataOperateCode"] = data.DataOperateCode;
            task["dataOperateValue"] = Operations[data.DataOperateCode].Key;
            task["operateId"] = data.OperateId;
            task["uploadEntityId"] = data.UploadEntityId;
            task["dataName"] = data.DataName;
            task["operateName"] = data.OperateName;
            task["uploadState"] = (int)UploadStateEnum.WaitUpload;
            task["priority"] = 0;
            task["del"] = 0;
            task["createTime"] = DateTime.Now;
            return task.Insert();
        }
    }
}
