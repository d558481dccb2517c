/*
 * Loads one order's data set and adds display columns to it. BindDetail fetches the tables from
 * the service, then walks the "order", "order_product" and "order_refundment" tables row by row.
 * Each fill helper adds its column if the table lacks it. It then sets a name looked up from an
 * enum dictionary, the first product image read from disk, or a fixed action text. The remaining
 * public methods hand their arguments straight to the service.
 */
using System;
using System.Data;
using System.IO;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using NetShop.OperateUtil;
namespace NetShop.Client.Controller
{
    /// <summary>
    /// 订单详情控制器
    /// </summary>
    public class OrderDetailController : BaseController
    {
        OrderDetailService service;

        public OrderDetailController()
            : base()
        {
            service = new OrderDetailService();
        }

        /// <summary>
        /// 查找订单详情
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="orderSet">订单详细信息</param>
        public void BindDetail(string orderId, out DataSet orderSet)
        {
            // The three tables must be present under these names. Each helper adds its column
            // inside the row loop, so a table with no rows gets no added column.
            orderSet = service.GetOrderDetail(orderId);
            AddOrderFields(orderSet.Tables["order"]);
            AddOrderProductFields(orderSet.Tables["order_product"]);
            AddRefundmentFields(orderSet.Tables["order_refundment"]);
        }

        #region 增加表字段

        /// <summary>
        /// 产品表增加字段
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
        /// 订单增加字段
        /// </summary>
        /// <param name="dt"></param>
        private void AddOrderFields(DataTable dt)
        {
            foreach (DataRow row in dt.Rows)
            {
                // Order rows receive three display names, for logistics type, order state and
                // payment account type; each stays null when its source cell is null or not a
                // defined code.
                FillLogisticsTypeName(row);
                FillOrderState(row);
                FillPayAcountType(row);
            }
        }

        /// <summary>
        /// 退单增加字段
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
        /// 填充图片
        /// </summary>
        /// <param name="row"></param>
        private void FillProductImage(DataRow row)
        {
            // The column is created by the first row in the loop and reused by the later rows.
            if (!row.Table.Columns.Contains("firstImg")) row.Table.Columns.Add("firstImg", typeof(byte[]));
            if (row["photo"] == DBNull.Value) return;

            // photo holds '|'-separated paths relative to the application base directory, and only
            // the first is used. "a.jpg|b.jpg" loads BaseDirectory + "a.jpg". A null photo or a
            // missing file leaves firstImg null.
            string[] pics = row["photo"].ToString().Split('|');
            if (pics.Length == 0) return;

            string firstPic = AppDomain.CurrentDomain.BaseDirectory + pics[0];

            if (!File.Exists(firstPic)) return;
            row["firstImg"] = File.ReadAllBytes(firstPic);
        }

        /// <summary>
        /// 支付账户类型
        /// </summary>
        /// <param name="row"></param>
        private void FillPayAcountType(DataRow row)
        {
            if (!row.Table.Columns.Contains("PayAcountTypeName")) row.Table.Columns.Add("PayAcountTypeName", typeof(string));
            if (row["payAcountType"] == System.DBNull.Value)
                return;

            // The raw value is checked against the enum before the cast, so codes with no member
            // leave the name null instead of reaching the dictionary.
            if (Enum.IsDefined(typeof(PayAcountTypeEnum), row["payAcountType"]))
            {
                row["PayAcountTypeName"] = PayAcountTypeDictionary.Instance[(PayAcountTypeEnum)row["payAcountType"]];
            }
        }

        /// <summary>
        /// 订单状态
        /// </summary>
        /// <param name="row"></param>
        private void FillOrderState(DataRow row)
        {
            if (!row.Table.Columns.Contains("orderStateName")) row.Table.Columns.Add("orderStateName", typeof(string));
            if (row["state"] == System.DBNull.Value)
                return;

            if (Enum.IsDefined(typeof(OrderStatusEnum), row["state"]))
            {
                // The stored state goes through OrderStatusGetter before the dictionary lookup,
                // while the IsDefined check above uses the raw cell value.
                row["orderStateName"] =
                    OrderStateDictionary.Instance[
                        OrderStatusGetter.GetOrderStatus(row["state"])];
            }
        }

        private void FillProductState(DataRow row)
        {
            if (!row.Table.Columns.Contains("statename")) row.Table.Columns.Add("statename", typeof(string));
            if (row["productState"] == DBNull.Value) return;
            // Unlike the payment check, the cell is cast to int before IsDefined, so productState
            // must hold a boxed int for this cast to succeed.
            if (Enum.IsDefined(typeof(OrderProductStatusEnum), (int)row["productState"]))
            {
                row["statename"] = OrderProductStatusDictionary.Instance[(OrderProductStatusEnum)row["productState"]];
            }
        }

        /// <summary>
        /// 物流模板
        /// </summary>
        /// <param name="row"></param>
        private void FillLogisticsTypeName(DataRow row)
        {
            if (!row.Table.Columns.Contains("logisticsTypeName")) row.Table.Columns.Add("logisticsTypeName", typeof(string));
            if (row["logisticsType"] == System.DBNull.Value)
                return;

            // The logisticsType cell must hold an int for this cast; undefined codes leave
            // logisticsTypeName null.
            if (Enum.IsDefined(typeof(LogisticsTypeEnum), (int)row["logisticsType"]))
            {
                row["logisticsTypeName"] = LogisticsTypeDictionary.Instance[(LogisticsTypeEnum)row["logisticsType"]];
            }
        }

        /// <summary>
        /// 退款状态
        /// </summary>
        /// <param name="row"></param>
        private void FillRefundState(DataRow row)
        {
            if (!row.Table.Columns.Contains("refundStateName")) row.Table.Columns.Add("refundStateName", typeof(string));

            if (row["refundState"] == System.DBNull.Value)
                return;

            // DataTable column lookup ignores case when no exact-case match exists, so
            // "RefundState" and "refundState" reach the same column.
            if (Enum.IsDefined(typeof(RefundStateEnum), (int)row["RefundState"]))
            {
                row["refundStateName"] = RefundStateDictionary.Instance[(RefundStateEnum)row["RefundState"]];
            }
        }

        /// <summary>
        /// 动作
        /// </summary>
        /// <param name="row"></param>
        private void FillConstString(DataRow row)
        {
            if (!row.Table.Columns.Contains("constStr")) row.Table.Columns.Add("constStr", typeof(string));
            // Every refund row gets the same fixed action text, whatever its refund state.
            row["constStr"] = "处理";
        }

        #endregion

        /// <summary>
        /// 获取地址
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="productGUID"></param>
        /// <returns></returns>
        public string GetUrl(int shopId, string productGUID)
        {
            return service.Geturl(shopId, productGUID);
        }

        /// <summary>
        /// 保存短信消息
        /// </summary>
        /// <param name="dto"></param>
        public void SaveMessage(OrderSaveMessageDTO dto)
        {
            service.SaveMessage(dto);
        }

        /// <summary>
        /// 保存物流账单产品的简称
        /// </summary>
        /// <param name="billProDTO"></param>
        public void SaveShortTitle(LoginsiticsBillProDTO billProDTO, int shopid)
        {
            // There are two SaveShortTitle overloads. This one takes a bill product DTO plus a
            // shop id, and the next takes a single short-name DTO; both only forward to the
            // service.
            service.SaveShortTitle(billProDTO, shopid);
        }

        /// <summary>
        /// 插入一条短标题记录
        /// </summary>
        /// <param name="DTO"></param>
        public void SaveShortTitle(OrderItemShortNameDTO DTO)
        {
            service.SaveShortTitle(DTO);
        }

        /// <summary>
        /// 更新发票抬头
        /// </summary>
        /// <param name="billProDTO"></param>
        public void saveInvoiceTitle(LoginsiticsBillProDTO billProDTO)
        {
            service.saveInvoiceTitle(billProDTO);
        }

        /// <summary>
        /// 根据Value 获取 Id
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public int GetIdByVal(string val)
        {
            // Null or empty input returns 0 without querying the service.
            if (string.IsNullOrEmpty(val))
            {
                return 0;
            }
            return service.GetIdByValue(val);
        }
    }
}
