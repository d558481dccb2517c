using System.Collections.Generic;

namespace NetShopEngine
{
    /// <summary>
    /// The operations the engines know, looked up by their code.
    /// </summary>
    public static class DataOpeTypeGetter
    {
        private static readonly IList<DataOpeType> all = new List<DataOpeType>
        {
            new DataOpeType(ContentTypeEnum.API, "autoget_api", "自动获取接口信息"),
            // The uploads of a product: the value is the kind of change of sp_listOperation
            // (ListOperationEnum) that the upload sends.
            new DataOpeType(ContentTypeEnum.Product, OpeTypeEnum.Upload, "product_onsale", "上架", 1),
            new DataOpeType(ContentTypeEnum.Product, OpeTypeEnum.Upload, "product_instock", "下架", 2),
            new DataOpeType(ContentTypeEnum.Product, OpeTypeEnum.Upload, "product_add", "新增商品", 3),
            new DataOpeType(ContentTypeEnum.Product, OpeTypeEnum.Upload, "product_update", "修改商品", 4),
            // The uploads of an order's operations, queued by the order screens.
            new DataOpeType(ContentTypeEnum.OrderInfo, OpeTypeEnum.Upload, "order_remark", "修改备注", 1),
            new DataOpeType(ContentTypeEnum.OrderInfo, OpeTypeEnum.Upload, "order_appraise", "评价", 2),
            new DataOpeType(ContentTypeEnum.OrderInfo, OpeTypeEnum.Upload, "order_delivery", "发货", 3),
            new DataOpeType(ContentTypeEnum.OrderInfo, OpeTypeEnum.Upload, "order_price", "修改价格", 4),
            new DataOpeType(ContentTypeEnum.OrderInfo, OpeTypeEnum.Upload, "order_close", "关闭交易", 5),
            new DataOpeType(ContentTypeEnum.OrderInfo, OpeTypeEnum.Upload, "order_delay", "延长收货时间", 6),
            // The answers to a refund, queued by the refund screens as operations on its order.
            new DataOpeType(ContentTypeEnum.OrderInfo, OpeTypeEnum.Upload, "refund_agree", "同意退款", 7),
            new DataOpeType(ContentTypeEnum.OrderInfo, OpeTypeEnum.Upload, "refund_refuse", "拒绝退款", 8),
            new DataOpeType(ContentTypeEnum.OrderInfo, OpeTypeEnum.Upload, "refund_message", "退款留言", 9),
            // A complaint filed here and the seller's messages on a complaint.
            new DataOpeType(ContentTypeEnum.Complain, OpeTypeEnum.Upload, "complain_add", "投诉", 1),
            new DataOpeType(ContentTypeEnum.Complain, OpeTypeEnum.Upload, "complain_message", "投诉留言", 2)
        };

        /// <summary>
        /// The operation of the code, or null when there is none.
        /// </summary>
        public static DataOpeType GetDataOpeTypeByCode(string code)
        {
            foreach (DataOpeType t in all)
            {
                if (t.Code == code) return t;
            }
            return null;
        }

        /// <summary>
        /// The operation of that kind and value on the content, or null when there is none.
        /// </summary>
        public static DataOpeType GetDataOpeType(ContentTypeEnum contentType, OpeTypeEnum opeType, int value)
        {
            foreach (DataOpeType t in all)
            {
                if (t.ContentType == contentType && t.OpeType == opeType && t.Value == value) return t;
            }
            return null;
        }

        /// <summary>
        /// The operations of that kind on the content.
        /// </summary>
        public static IList<DataOpeType> GetList(ContentTypeEnum contentType, OpeTypeEnum opeType)
        {
            List<DataOpeType> list = new List<DataOpeType>();
            foreach (DataOpeType t in all)
            {
                if (t.ContentType == contentType && t.OpeType == opeType) list.Add(t);
            }
            return list;
        }
    }
}
