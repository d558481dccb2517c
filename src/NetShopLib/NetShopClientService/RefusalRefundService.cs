using DataUtil;
using NetShop.Client.Service;
using NetShop.OperateUtil;
using NetShopClientDTO;

namespace NetShopClientService
{
    /// <summary>
    /// Refusing a refund; the seller must give a reason.
    /// </summary>
    public class RefusalRefundService : RefundBaseService
    {
        /// <summary>
        /// Fills the refund and the reason its operation not sent yet holds.
        /// </summary>
        public RefusalRefundDTO GetRefundMessage(RefusalRefundDTO dto)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            Entity refund = FillRefund(helper, dto);
            dto.RefundState = refund.GetInt("refundState");
            dto.RefuseReason = PendingOperation(helper, refund).GetString("refuseReason");
            return dto;
        }

        /// <summary>
        /// Refuses the refund with the reason and, when asked, queues the refusal's upload; false
        /// without a reason, or when the refund waits for no answer of the seller.
        /// </summary>
        public bool Save(RefusalRefundDTO dto, bool isUpload)
        {
            if (string.IsNullOrEmpty(dto.RefuseReason) || dto.RefuseReason.Trim().Length == 0)
            {
                return false;
            }
            return InTransaction(helper =>
            {
                Entity refund = GetRefundment(helper, dto.RefundmentId);
                RefundStateEnum state = (RefundStateEnum)refund.GetInt("refundState");
                if (!WaitsForSeller(state))
                {
                    return false;
                }
                Entity op = PendingOperation(helper, refund);
                op["refuseReason"] = dto.RefuseReason.Trim();
                SaveOperation(helper, refund, op, OrderUploadTask.RefundRefuse, isUpload);
                helper.ExecuteNonQuery("update bill_refundment set refundState={0} where id={1}", (int)RefundStateEnum.SellerRefuse, dto.RefundmentId);
                dto.RefundState = (int)RefundStateEnum.SellerRefuse;
                return true;
            });
        }
    }
}
