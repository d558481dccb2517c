using System;
using DataUtil;
using NetShop.Client.Service;
using NetShop.OperateUtil;
using NetShopClientDTO;

namespace NetShopClientService
{
    /// <summary>
    /// What the refund screens share: a refund keeps at most one operation of the seller that has
    /// not been sent (bill_refundOperation with isUpload 0). An answer (agree, refuse, message)
    /// is written into that operation, with the remark it holds; sending it queues its upload as
    /// an operation on the order and marks it sent, so the next answer starts a new one.
    /// </summary>
    public class RefundBaseService : BaseService
    {
        /// <summary>
        /// The platform of the shop.
        /// </summary>
        public int getSystemId(int shopId)
        {
            return DbUtil.GetIntBySql("select sysId from sys_shop where id={0}", shopId);
        }

        /// <summary>
        /// The refund with its order's shop (shopId) and buyer (orderBuyerNick).
        /// </summary>
        protected static EntityCustom GetRefundment(IDbHelper helper, int refundmentId)
        {
            EntityCustom e = new EntityCustom("bill_refundment", helper);
            foreach (EntityCustom r in e.FindBySql("select r.*, o.shopId, o.buyerNick as orderBuyerNick from bill_refundment r inner join bill_order o on o.id=r.bill_order_id where r.id={0}", refundmentId))
            {
                return r;
            }
            return null;
        }

        /// <summary>
        /// The refund of the DTO, with the refund's own values filled into the DTO.
        /// </summary>
        protected static Entity FillRefund(IDbHelper helper, RefundBaseDTO dto)
        {
            Entity refund = GetRefundment(helper, dto.RefundmentId);
            dto.ShopId = refund.GetInt("shopId");
            dto.OrderCode = refund.GetString("orderCode");
            dto.RefundCode = refund.GetString("refundCode");
            dto.BuyerNick = BuyerNick(refund);
            dto.RefundFee = refund.GetDecimal("refundFee");
            dto.Reason = refund.GetString("reason");
            return refund;
        }

        /// <summary>
        /// The buyer of the refund, or of its order when the refund has none.
        /// </summary>
        protected static string BuyerNick(Entity refund)
        {
            return string.IsNullOrEmpty(refund.GetString("buyerNick")) ? refund.GetString("orderBuyerNick") : refund.GetString("buyerNick");
        }

        /// <summary>
        /// Whether a refund in the state waits for the seller to agree or refuse.
        /// </summary>
        protected static bool WaitsForSeller(RefundStateEnum state)
        {
            return state == RefundStateEnum.WaitSellerAgree || state == RefundStateEnum.WaitSellerConfirmGoods;
        }

        /// <summary>
        /// The refund's operation not sent yet, or a new one; two or more break the rule and throw.
        /// </summary>
        protected static Entity PendingOperation(IDbHelper helper, Entity refund)
        {
            var rows = new Entity("bill_refundOperation", helper).FindByWhere("refundmentId={0} and isUpload=0", refund.GetInt("id"));
            if (rows.Count > 1)
            {
                throw new Exception("数据异常,请检查对应的退款操作数据完整性");
            }
            if (rows.Count == 1)
            {
                return rows[0];
            }
            Entity op = new Entity("bill_refundOperation", helper);
            op["refundmentId"] = refund.GetInt("id");
            op["orderCode"] = refund.GetString("orderCode");
            op["refundCode"] = refund.GetString("refundCode");
            op["isUpload"] = 0;
            return op;
        }

        /// <summary>
        /// Saves the operation as an answer of the code (an agreement or a refusal it already holds
        /// stays its code) and, when asked, marks it sent and queues its upload.
        /// </summary>
        protected static void SaveOperation(IDbHelper helper, Entity refund, Entity op, string code, bool isUpload)
        {
            if (string.IsNullOrEmpty(op.GetString("operateCode")) || code != OrderUploadTask.RefundMessage)
            {
                op["operateCode"] = code;
            }
            op["operateTime"] = DateTime.Now;
            op["isUpload"] = isUpload ? 1 : 0;
            if (op["id"] == null)
            {
                op.Insert();
            }
            else
            {
                op.UpdateByKey();
            }
            if (isUpload)
            {
                Entity order = new Entity("bill_order", helper).FindByKey(refund.GetInt("bill_order_id"));
                OrderUploadTask.Add(helper, order, op.GetString("operateCode"), op.GetInt("id"));
            }
        }
    }
}
