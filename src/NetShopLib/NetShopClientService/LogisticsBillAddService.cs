using System;
using DataUtil;
using NetShop.Client.DTO;

namespace NetShopClientService
{
    /// <summary>
    /// Adds courier bills (bill_logistics). A bill of an order takes the order's shop and code and,
    /// where the bill gives none, its receiver, courier company, waybill number and sender address.
    /// </summary>
    public class LogisticsBillAddService : BaseService
    {
        /// <summary>
        /// Adds the bill; false, with the reason, when the order has a bill already or the bill has
        /// no shop or receiver.
        /// </summary>
        public bool AddNewLogisticsBill(LogisiticsBillDetailDTO billDetailDTO, out string errorMsg)
        {
            errorMsg = Complete(billDetailDTO);
            if (errorMsg == null && billDetailDTO.OrderId > 0 && BillIdOfOrder(billDetailDTO.OrderId) > 0)
            {
                errorMsg = "订单" + billDetailDTO.OrderCode + "已有快递单";
            }
            if (errorMsg != null)
            {
                return false;
            }
            Insert(billDetailDTO);
            return true;
        }

        /// <summary>
        /// The bill of the print screen: billId is the added bill (type 1), or the bill the order
        /// already has (type 2).
        /// </summary>
        public void AddNewLogisticsBill(LogisiticsBillDetailDTO billDetailDTO, ref string billId, ref int type)
        {
            string errorMsg = Complete(billDetailDTO);
            int id = billDetailDTO.OrderId > 0 ? BillIdOfOrder(billDetailDTO.OrderId) : 0;
            if (id > 0)
            {
                billId = id.ToString();
                type = 2;
                return;
            }
            if (errorMsg != null)
            {
                throw new Exception(errorMsg);
            }
            billId = Insert(billDetailDTO).ToString();
            type = 1;
        }

        public void EditLogisticsBill(LogisiticsBillDetailDTO billDetailDTO)
        {
            new NetShop.Client.Service.LogisiticsBillPrintService().EditLogisticsBill(billDetailDTO);
        }

        private static int BillIdOfOrder(int orderId)
        {
            return DbUtil.GetIntBySql("select id from bill_logistics where bill_order_id={0} order by id", orderId);
        }

        /// <summary>
        /// Fills the bill from its order; what the bill still lacks, or null.
        /// </summary>
        private static string Complete(LogisiticsBillDetailDTO dto)
        {
            if (dto.OrderId > 0)
            {
                Entity order = new Entity("bill_order").FindByKey(dto.OrderId);
                if (order == null)
                {
                    return "订单不存在";
                }
                dto.ShopId = order.GetInt("shopId");
                dto.OrderCode = order.GetString("orderCode");
                dto.ReceiverName = Or(dto.ReceiverName, order.GetString("receiverName"));
                dto.ReceiverDistrict = Or(dto.ReceiverDistrict, order.GetString("receiverDistrict"));
                dto.ReceiverStreetAddress = Or(dto.ReceiverStreetAddress, order.GetString("receiverStreetAddress"));
                dto.ReceiverZip = Or(dto.ReceiverZip, order.GetString("receiverZip"));
                dto.ReceiverPhone = Or(dto.ReceiverPhone, order.GetString("receiverPhone"));
                dto.ReceiverMobile = Or(dto.ReceiverMobile, order.GetString("receiverMobile"));
                dto.LogisticsCompany = Or(dto.LogisticsCompany, order.GetString("logisticsCompany"));
                dto.LogisticsNo = Or(dto.LogisticsNo, order.GetString("logisticsNo"));
                if (dto.ShipCompanyId <= 0) dto.ShipCompanyId = order.GetInt("shipCompanyId");
                if (dto.DeliveryAddressId <= 0) dto.DeliveryAddressId = order.GetInt("deliveryAddressId");
            }
            if (dto.ShopId <= 0)
            {
                return "请选择店铺";
            }
            if (string.IsNullOrEmpty(dto.ReceiverName) || dto.ReceiverName.Trim().Length == 0)
            {
                return "请填写收货人";
            }
            return null;
        }

        private static string Or(string value, string orderValue)
        {
            return string.IsNullOrEmpty(value) ? orderValue : value;
        }

        private static int Insert(LogisiticsBillDetailDTO dto)
        {
            Entity e = NetShop.Client.Service.LogisiticsBillPrintService.BillOf(dto);
            e["createTime"] = DateTime.Now;
            dto.Id = e.Insert();
            return dto.Id;
        }
    }
}
