using DataUtil;
using NetShop.Client.Service;
using NetShopClientDTO;

namespace NetShopClientService
{
    /// <summary>
    /// The seller's messages to the buyer of a refund.
    /// </summary>
    public class RefundMessageService : RefundBaseService
    {
        /// <summary>
        /// Fills the refund, the messages sent and the one its operation not sent yet holds.
        /// </summary>
        public RefundMessageDTO GetRefundMessage(RefundMessageDTO dto)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            Entity refund = FillRefund(helper, dto);
            dto.Messages = DbUtil.FindDtBySql("select message, operateTime from bill_refundOperation where refundmentId={0} and isUpload=1 and ifnull(message,'')<>'' order by id", dto.RefundmentId);
            dto.Message = PendingOperation(helper, refund).GetString("message");
            return dto;
        }

        /// <summary>
        /// Saves the message into the refund's operation not sent yet and, when asked, queues its
        /// upload; false for an empty message.
        /// </summary>
        public bool Save(RefundMessageDTO dto, bool isUpload)
        {
            if (string.IsNullOrEmpty(dto.Message) || dto.Message.Trim().Length == 0)
            {
                return false;
            }
            return InTransaction(helper =>
            {
                Entity refund = GetRefundment(helper, dto.RefundmentId);
                Entity op = PendingOperation(helper, refund);
                op["message"] = dto.Message.Trim();
                SaveOperation(helper, refund, op, OrderUploadTask.RefundMessage, isUpload);
                return true;
            });
        }
    }
}
