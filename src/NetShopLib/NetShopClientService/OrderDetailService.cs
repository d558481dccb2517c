using System.Data;
using DataUtil;

namespace NetShopClientService
{
    /// <summary>
    /// The presenters' order detail service, with a refund's detail: its products, and the local
    /// remark kept in its operation not sent yet.
    /// </summary>
    public class OrderDetailService : NetShop.Client.Service.OrderDetailService
    {
        /// <summary>
        /// The products of the order that the refund is for (those with its refund code).
        /// </summary>
        public DataTable GetRefundmentProductByRefundmentId(int refundmentId)
        {
            return DbUtil.FindDtBySql("select p.* from bill_orderProduct p inner join bill_refundment r on r.bill_order_id=p.bill_order_id and r.refundCode=p.refundCode"
                + " where r.id={0} order by p.id", refundmentId);
        }

        /// <summary>
        /// The refund with its order's shop and buyer.
        /// </summary>
        public DataTable GetRefundmentById(int refundmentId)
        {
            return DbUtil.FindDtBySql("select r.*, o.shopId, ifnull(r.buyerNick, o.buyerNick) as buyer from bill_refundment r inner join bill_order o on o.id=r.bill_order_id where r.id={0}", refundmentId);
        }

        public DataTable GetNotUploadRefundOperationByRefundmentId(int refundmentId)
        {
            return DbUtil.FindDtBySql("select * from bill_refundOperation where refundmentId={0} and isUpload=0 order by id", refundmentId);
        }

        public int GetSysIdByShopId(int shopId)
        {
            return DbUtil.GetIntBySql("select sysId from sys_shop where id={0}", shopId);
        }

        public void UpdateRefundOperationRemarkById(int id, string remark)
        {
            DbUtil.ExecuteSql("update bill_refundOperation set remark={0}, operateTime=datetime('now', 'localtime') where id={1}", remark, id);
        }

        /// <summary>
        /// A new operation of the refund, not sent, holding only the remark.
        /// </summary>
        public void InsertRefundOperationRemark(int refundmentId, string orderCode, string refundCode, string remark)
        {
            DbUtil.ExecuteSql("insert into bill_refundOperation (refundmentId, orderCode, refundCode, remark, isUpload, operateTime) values ({0}, {1}, {2}, {3}, 0, datetime('now', 'localtime'))",
                refundmentId, orderCode, refundCode, remark);
        }

        /// <summary>
        /// The product's page at the platform of the order's shop.
        /// </summary>
        public string GetProducturl(int bill_order_id, string productGUID)
        {
            return Geturl(DbUtil.GetIntBySql("select shopId from bill_order where id={0}", bill_order_id), productGUID);
        }
    }
}
