using DataUtil;
using NetShop.Client.Service;
using NetShop.OperateUtil;
using NetShopClientDTO;

namespace NetShopClientService
{
    /// <summary>
    /// Agreeing to a refund. Asked before the goods came back, a refund whose buyer has received
    /// them waits for the goods, at the sender address given; otherwise the refund succeeds.
    /// </summary>
    public class RefundOperationService : RefundBaseService
    {
        /// <summary>
        /// Fills the refund, the shop's addresses and what its operation not sent yet holds.
        /// </summary>
        public RefundOperationDTO GetRefundOperation(RefundOperationDTO dto)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            Entity refund = FillRefund(helper, dto);
            dto.GoodsStatus = refund.GetInt("goodsStatus");
            dto.RefundState = refund.GetInt("refundState");
            dto.Addresses = DbUtil.FindDtBySql("select id, contact from sys_deliveryAddress where shopId={0} order by isDefault desc, id", dto.ShopId);
            Entity op = PendingOperation(helper, refund);
            dto.DeliveryAddressId = op.GetInt("deliveryAddressId");
            dto.Message = op.GetString("message");
            return dto;
        }

        /// <summary>
        /// Agrees to the refund and, when asked, queues the agreement's upload; false when the
        /// refund waits for no answer of the seller, or the goods must come back and no address
        /// is given.
        /// </summary>
        public bool Save(RefundOperationDTO dto, bool isUpload)
        {
            return InTransaction(helper =>
            {
                Entity refund = GetRefundment(helper, dto.RefundmentId);
                RefundStateEnum state = (RefundStateEnum)refund.GetInt("refundState");
                RefundStateEnum next = RefundStateEnum.Success;
                if (state == RefundStateEnum.WaitSellerAgree && refund.GetInt("goodsStatus") == 1)
                {
                    if (dto.DeliveryAddressId <= 0)
                    {
                        return false;
                    }
                    next = RefundStateEnum.WaitBuyerReturnGoods;
                }
                else if (!WaitsForSeller(state))
                {
                    return false;
                }
                Entity op = PendingOperation(helper, refund);
                op["deliveryAddressId"] = next == RefundStateEnum.WaitBuyerReturnGoods ? dto.DeliveryAddressId : 0;
                op["message"] = dto.Message;
                SaveOperation(helper, refund, op, OrderUploadTask.RefundAgree, isUpload);
                helper.ExecuteNonQuery("update bill_refundment set refundState={0} where id={1}", (int)next, dto.RefundmentId);
                dto.RefundState = (int)next;
                return true;
            });
        }
    }
}
