/*
 * Prepares refund data for the refund detail view. Product rows get two derived columns, the first
 * photo's bytes and a product state name. The refund row gets goods-status and refund-state names
 * before it is shown. The presenter also bundles a refund and its not-yet-uploaded operations into
 * a DataSet whose table names EditOrSendRemark relies on to update a remark, insert one, or
 * refuse. Unlike most presenters here, it does not derive from BasePresenter and catches no
 * exceptions.
 */
using System;
using System.Linq;
using NetShopClientIView;
using System.Data;
using NetShopClientService;
using DataUtil;
using CommonUtil;
using OperateUtil;
using System.IO;

namespace NetShopClientPresenter
{
    public class RefundDetailPresenter
    {
        private IRefundDetailView view;
        public OrderDetailService service;
        public RefundDetailPresenter(IRefundDetailView view)
        {
            this.view = view;
            this.service = new OrderDetailService();
        }
        public void BindRefundProductsByRefundmentId(int refundmentId)
        {
            DataTable dt= this.service.GetRefundmentProductByRefundmentId(refundmentId);
            // The derived columns are added before binding so the view can show them.
            FillRefundProductFields(dt);
            this.view.BindRefundProducts(dt);
        }
        public void BindNotUploadRefundRemark(int refundmentId)
        {
            DataSet ds = new DataSet();
            
            DataTable refundment_dt = this.service.GetRefundmentById(refundmentId);
            // The table names "refundment" and "refund_operation" are what EditOrSendRemark reads
            // back from this DataSet.
            refundment_dt.TableName = "refundment";
            ds.Tables.Add(refundment_dt);

            DataTable refund_operation_dt = this.service.GetNotUploadRefundOperationByRefundmentId(refundmentId);
            refund_operation_dt.TableName = "refund_operation";
            ds.Tables.Add(refund_operation_dt);
            
            this.view.BindRefundRemark(ds);
        }
        public void SetRefundmentDetail(DataRowView row)
        {
            // The names are filled on the underlying row, so the DataRowView passed to the view
            // already carries the new columns.
            FillRefundmentGoodsState(row.Row);
            FillRefundState(row.Row);
            this.view.SetRefundmentInfo(row);
        }
        public int GetSysIdByShopId(int shopid)
        {
            return this.service.GetSysIdByShopId(shopid);
        }
        public void EditOrSendRemark(DataSet refundAndOperation,string remark)
        {
            DataTable refundment = refundAndOperation.Tables["refundment"];
            DataTable refund_operation = refundAndOperation.Tables["refund_operation"];

            // With no refund row there is nothing to attach a remark to, so the method returns
            // without saving.
            if (refundment.Rows.Count == 0)
            {
                return;
            }

            // One pending operation row gets its remark updated by id. No row leads to a new
            // operation being inserted. Two or more rows throw.
            if (refund_operation.Rows.Count == 1)
            {
                DataRow refundOpRow = refundAndOperation.Tables["refund_operation"].Rows[0];
                service.UpdateRefundOperationRemarkById((int)refundOpRow["id"], remark);
            }
            else if (refund_operation.Rows.Count == 0)
            {
                int refundmentId = (int)refundment.Rows[0]["id"];
                string orderCode = refundment.Rows[0]["orderCode"].ToString();
                string reundCode = refundment.Rows[0]["refundCode"].ToString();
                // A new operation needs a positive refund id and non-empty order and refund codes;
                // if any of them is missing, the method returns without saving.
                if (refundmentId <= 0 || string.IsNullOrEmpty(orderCode) || string.IsNullOrEmpty(reundCode))
                {
                    return;
                }
                service.InsertRefundOperationRemark(refundmentId,orderCode,reundCode, remark);
            }
            else
            {
                throw new Exception("数据异常,请检查对应的退款操作数据完整性");
            }
 
        }
        private void FillRefundProductFields(DataTable dt)
        {
            foreach (DataRow row in dt.Rows)
            {
                FillProductImage(row);
                FillProductState(row);
            }
        }
        private void FillProductImage(DataRow row)
        {
            // The column is added on first use, so the first row processed adds it for the whole
            // table.
            if (!row.Table.Columns.Contains("firstImg"))
            {
                row.Table.Columns.Add("firstImg", typeof(byte[]));
            }
            if (row["photo"] == DBNull.Value)
            {
                return;
            }
            // photo holds paths separated by '|', and only the first one is used, relative to the
            // application base directory. For example, "img/a.jpg|img/b.jpg" reads BaseDirectory +
            // "img/a.jpg".
            string[] photoArr = row["photo"].ToString().Split(new char[] { '|' });
            if (photoArr.Length == 0)
            {
                return;
            }
            string photo = AppDomain.CurrentDomain.BaseDirectory + photoArr[0];
            // A missing file leaves firstImg as DBNull, just like a null photo.
            if (!File.Exists(photo))
            {
                return;
            }
            row["firstImg"] = File.ReadAllBytes(photo);
        }
        private void FillProductState(DataRow row)
        {
            if (!row.Table.Columns.Contains("statename"))
            {
                row.Table.Columns.Add("statename",typeof(string));
            }
            if (row["productState"] == DBNull.Value)
            {
                return;
            }
            // productState is unboxed with an int cast, so it must hold an int. Values outside
            // OrderProductStatusEnum leave statename unset instead of reaching the dictionary
            // lookup.
            if (Enum.IsDefined(typeof(OrderProductStatusEnum), (int)row["productState"]))
            {
                row["statename"] = OrderProductStatusDictionary.Instance[(OrderProductStatusEnum)row["productState"]];
            }
        }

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
            // Applies the same guard for the refund state, against RefundStateEnum.
            if (Enum.IsDefined(typeof(RefundStateEnum), (int)row["RefundState"]))
            {
                row["refundStateName"] = RefundStateDictionary.Instance[(RefundStateEnum)row["RefundState"]];
            }
        }

        private void FillRefundmentGoodsState(DataRow row)
        {
            if (!row.Table.Columns.Contains("goodsStatusName"))
            {
                // Added without a type, so by DataTable default it is a string column.
                row.Table.Columns.Add("goodsStatusName");
            }
            if (row["goodsStatus"] == DBNull.Value)
            {
                return;
            }
            // 0 maps to "buyer has not received the goods", 2 to "buyer has returned the goods",
            // and any other value, such as 1, to "buyer has received the goods".
            if ((int)row["goodsStatus"] == 0)
                row["goodsStatusName"] = "买家未收到货";
            else if ((int)row["goodsStatus"] == 2)
                row["goodsStatusName"] = "买家已退货";
            else
                row["goodsStatusName"] = "买家已收到货";

        }

        public void GetUrl(int bill_order_id, string productGUID)
        {
            // The service's URL is passed straight to the view.
            string url = service.GetProducturl(bill_order_id, productGUID);
            view.AfterGetUrl(url);
        }
    }
}
