using System;
using System.Data;
using DataUtil;
using NetShop.Client.Service;
using NetShop.OperateUtil;
using NetShopClientDTO;

namespace NetShopClientService
{
    /// <summary>
    /// Gives the buyer of a sent order more days before the receipt is taken as confirmed.
    /// </summary>
    public class DealyTimeService : BaseService
    {
        /// <summary>
        /// Fills the order's code, buyer and receipt deadline into the DTO.
        /// </summary>
        public DealyTimeDTO GetComplain(DealyTimeDTO dto)
        {
            Entity order = new Entity("bill_order").FindByKey(dto.OrderId);
            dto.OrderCode = order.GetString("orderCode");
            dto.BuyerNick = order.GetString("buyerNick");
            dto.ReceiveEndTime = order["receiveEndTime"] == null ? (DateTime?)null : order.GetDateTime("receiveEndTime");
            return dto;
        }

        /// <summary>
        /// The numbers of days the time can be extended by (dictionary "ycts").
        /// </summary>
        public DataTable GetDealyTimeDate()
        {
            return GetDtValueAndNameOfSysEnum(0, "ycts");
        }

        /// <summary>
        /// Extends the order's receipt deadline by the DTO's days and, when asked, queues the
        /// extension's upload; false when the order is not waiting for the buyer's receipt.
        /// </summary>
        public bool Save(DealyTimeDTO dto, bool isUpload)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                Entity order = new Entity("bill_order", helper).FindByKey(dto.OrderId);
                if (OrderStatusGetter.GetOrderStatus(order["state"]) != OrderStatusEnum.WaitBuyerConfirm)
                {
                    helper.Rollback();
                    return false;
                }
                DateTime end = order["receiveEndTime"] == null ? DateTime.Now : order.GetDateTime("receiveEndTime");
                order["receiveEndTime"] = end.AddDays(dto.DelayDays);
                order["modifyTime"] = DateTime.Now;
                order.UpdateByKey();
                if (isUpload) OrderUploadTask.Add(helper, order, OrderUploadTask.Delay, dto.OrderId);
                helper.Commit();
                dto.ReceiveEndTime = end.AddDays(dto.DelayDays);
                return true;
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }
    }
}
