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
    public class DealyTimeService : OrderOperationService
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
            DateTime receiveEndTime = DateTime.MinValue;
            bool ok = ChangeOrder(dto.OrderId, OrderStatusEnum.WaitBuyerConfirm, OrderUploadTask.Delay, isUpload, (helper, order) =>
            {
                DateTime end = order["receiveEndTime"] == null ? DateTime.Now : order.GetDateTime("receiveEndTime");
                receiveEndTime = end.AddDays(dto.DelayDays);
                order["receiveEndTime"] = receiveEndTime;
            });
            if (ok) dto.ReceiveEndTime = receiveEndTime;
            return ok;
        }
    }
}
