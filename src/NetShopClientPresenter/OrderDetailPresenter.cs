/*
 * Builds the order detail display. It loads a DataSet with order, order-product and refund tables,
 * adds readable name columns computed from stored codes, then binds the set to the view. Each Fill
 * helper adds its target column the first time it sees a row and skips rows whose source value is
 * DBNull. A helper writes a name only when the code is a defined value of the matching enum,
 * looked up in a singleton dictionary. Product rows also get the bytes of their first photo file.
 */
using System;

using System.Data;
using System.IO;

using NetShopClientIView;
using NetShopClientService;
using NetShopClientDTO;
using OperateUtil;
using DataUtil;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 订单详细Presenter
    /// </summary>
    public class OrderDetailPresenter : BasePresenter
    {
        private IOrderDetailView view;
        private OrderDetailService service;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="view"></param>
        public OrderDetailPresenter(IOrderDetailView view)
        {
            this.view = view;
            service = new OrderDetailService();
        }
        /// <summary>
        /// 绑定订单信息
        /// </summary>
        /// <param name="id"></param>
        public void BindDetail(int id)
        {
            // The service's DataSet must contain tables named order, order_product and
            // order_refundment. A missing name gives a null table, and the Rows loop in the helper
            // then throws.
            DataSet ds = service.GetOrderDetail(id);
            AddOrderFields(ds.Tables["order"]);
            AddOrderProductFields(ds.Tables["order_product"]);
            AddRefundmentFields(ds.Tables["order_refundment"]);
            // The added columns exist only on tables with at least one row, since each is created
            // while visiting a row. An order with no refunds has no refundStateName or constStr
            // column.
            view.BindOrder(ds);
        }
        /// <summary>
        /// 订单商品表操作
        /// </summary>
        /// <param name="dt"></param>
        private void AddOrderProductFields(DataTable dt)
        {
            foreach (DataRow row in dt.Rows)
            {
                FillProductImage(row);
               
                FillProductState(row);
            }
        }
        /// <summary>
        /// 订单表操做
        /// </summary>
        /// <param name="dt"></param>
        private void AddOrderFields(DataTable dt)
        {
            foreach (DataRow row in dt.Rows)
            {
                FillLogisticsTypeName(row);
                FillOrderState(row);
                FillPayAcountType(row); 
            }
        }
        /// <summary>
        /// 退款单表操作
        /// </summary>
        /// <param name="dt"></param>
        private void AddRefundmentFields(DataTable dt)
        {
            foreach (DataRow row in dt.Rows)
            {
                FillRefundState(row);
                FillConstString(row);
            }
        }
        /// <summary>
        /// 填充第一张图片
        /// </summary>
        /// <param name="row">订单商品表对应行</param>
        /// <returns></returns>
        private void FillProductImage(DataRow row)
        {
            // Checked on every row but added only once. The byte[] column stays DBNull when the
            // photo is missing or its file does not exist.
            if (!row.Table.Columns.Contains("firstImg"))
            {
                row.Table.Columns.Add("firstImg", typeof(byte[]));
            }
            if (row["photo"] == DBNull.Value)
            {
                return;
            }
            // photo holds '|'-separated paths and only the first is used. For
            // "img/a.jpg|img/b.jpg", the path built is BaseDirectory followed directly by
            // "img/a.jpg".
            string[] files = row["photo"].ToString().Split('|');
            if (files.Length == 0)
            {
                return;
            }
            string filePath = AppDomain.CurrentDomain.BaseDirectory + files[0];
            if (!File.Exists(filePath))
            {
                return;
            }
            // The whole file is loaded into the row, so the image bytes stay in memory as long as
            // the DataSet does.
            row["firstImg"] = File.ReadAllBytes(filePath);
        }
        /// <summary>
        /// 填充第 支付账户账户类型
        /// </summary>
        /// <param name="row">订单表对应行</param>
        /// <returns></returns>
        private void FillPayAcountType(DataRow row)
        {
            if (!row.Table.Columns.Contains("PayAcountTypeName"))
            {
                row.Table.Columns.Add("PayAcountTypeName", typeof(string));
            }
            if (row["payAcountType"] == DBNull.Value)
            {
                return;
            }
            // Enum.IsDefined filters out codes with no enum member, which leaves the name DBNull,
            // so the dictionary indexer is reached only with defined values.
            if (Enum.IsDefined(typeof(PayAcountTypeEnum), row["payAcountType"]))
            {
                row["PayAcountTypeName"] = PayAcountTypeDictionary.Instance[(PayAcountTypeEnum)row["payAcountType"]];
            }
        }
        /// <summary>
        /// 填充订单状态名称
        /// </summary>
        /// <param name="row">订单表对应行</param>
        /// <returns></returns>
        private void FillOrderState(DataRow row)
        {
            if (!row.Table.Columns.Contains("orderStateName"))
            {
                row.Table.Columns.Add("orderStateName", typeof(string));
            }
            if (row["state"] == DBNull.Value)
            {
                return;
            }
            if (Enum.IsDefined(typeof(OrderStatusEnum), row["state"]))
            {
                // The code is converted through OrderStatusGetter before the dictionary lookup,
                // while the other helpers cast the stored value directly.
                row["orderStateName"] = OrderStateDictionary.Instance[OrderStatusGetter.GetOrderStatus(row["state"])];
            }
        }
        /// <summary>
        /// 填充产品状态名称
        /// </summary>
        /// <param name="row">订单商品表对应行</param>
        /// <returns></returns>
        private void FillProductState(DataRow row)
        {
            if (!row.Table.Columns.Contains("statename"))
            {
                row.Table.Columns.Add("statename", typeof(string));
            }
            if (row["productState"] == DBNull.Value)
            {
                return;
            }
            // The (int) cast unboxes, so productState must be stored as Int32. The defined check
            // then guards the dictionary lookup.
            if (Enum.IsDefined(typeof(OrderProductStatusEnum), (int)row["productState"]))
            {
                row["statename"] = OrderProductStatusDictionary.Instance[(OrderProductStatusEnum)row["productState"]];
            }
        }
        /// <summary>
        /// 填充物流类型名称
        /// </summary>
        /// <param name="row">订单表对应行</param>
        /// <returns></returns>
        private void FillLogisticsTypeName(DataRow row)
        {
            if (!row.Table.Columns.Contains("logisticsTypeName"))
            {
                row.Table.Columns.Add("logisticsTypeName", typeof(string));
            }
            if (row["logisticsType"] == DBNull.Value)
            {
                return;
            }
            // Same unboxing requirement: logisticsType must be stored as Int32.
            if (Enum.IsDefined(typeof(LogisticsTypeEnum), (int)row["logisticsType"]))
            {
                row["logisticsTypeName"] = LogisticsTypeDictionary.Instance[(LogisticsTypeEnum)row["logisticsType"]];
            }
        }
        /// <summary>
        /// 获取退货状态
        /// </summary>
        /// <param name="row">退款单对应行</param>
        private void FillRefundState(DataRow row)
        {
            if (!row.Table.Columns.Contains("refundStateName"))
            {
                row.Table.Columns.Add("refundStateName", typeof(string));
            }
            if (row["refundState"] == DBNull.Value)
            {
                return;
            }
            if (Enum.IsDefined(typeof(RefundStateEnum), (int)row["RefundState"]))
            {
                row["refundStateName"] = RefundStateDictionary.Instance[(RefundStateEnum)row["RefundState"]];
            }
        }
        /// <summary>
        /// 获取dataGrid Button 上显示的中文字
        /// </summary>
        /// <param name="row">退款单对应行</param>
        private void FillConstString(DataRow row)
        {
            if (!row.Table.Columns.Contains("constStr"))
            {
                row.Table.Columns.Add("constStr", typeof(string));
            }
            // Every refund row gets the same fixed caption, whether or not it has a refund state.
            row["constStr"] = "处理";
        }
        /// <summary>
        /// 获取产品的网址信息
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="productGUID"></param>
        public void GetUrl(int shopId,string productGUID)
        {
            // Resolves the product's web address from the shop id and product GUID and pushes it
            // to AfterGetUrl; nothing is caught.
            string url = service.Geturl(shopId, productGUID);
            view.AfterGetUrl(url);
        }
    }
}
