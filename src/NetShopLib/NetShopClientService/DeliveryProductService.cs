/*
 * Gathers what the send screen shows for one order and then sends it. GetOrderTraderProduct reads
 * the bill_order row into the DTO, the list methods fill the screen's choices, and
 * SaveDeliveryrProduct runs in one transaction: it adds an operation, ships the order under that
 * operation's id and, if IsUpload is set, queues the upload.
 */
using System;
using System.Data;
using DataUtil;
using NetShop.Client.Service;
using NetShop.OperateUtil;
using NetShopClientDTO;

namespace NetShopClientService
{
    /// <summary>
    /// Sends one order.
    /// </summary>
    public class DeliveryProductService : OrderBatchPostPrdService
    {
        /// <summary>
        /// Fills the order, its receiver and the sender's address into the DTO: the order's own,
        /// else the shop's default one.
        /// </summary>
        public DeliveryProductDTO GetOrderTraderProduct(DeliveryProductDTO dto)
        {
            Entity order = new Entity("bill_order").FindByKey(dto.OrderId);
            dto.OrderCode = order.GetString("orderCode");
            dto.ShopId = order.GetInt("shopId");
            dto.BuyerNick = order.GetString("buyerNick");
            // District and street are joined without a space, the other parts with one: "Ann",
            // "East", "Road 5", "139" gives "Ann EastRoad 5 139".
            dto.ReceiverInfo = order.GetString("receiverName") + " " + order.GetString("receiverDistrict") + order.GetString("receiverStreetAddress")
                + " " + order.GetString("receiverMobile");
            dto.ShipCompanyId = order.GetInt("shipCompanyId");
            dto.LogisticsCompany = order.GetString("logisticsCompany");
            dto.LogisticsNo = order.GetString("logisticsNo");
            dto.LogisticsType = order.GetInt("shippingType");
            dto.SellerMessage = order.GetString("sellerMessage");
            dto.DeliveryAddressId = order.GetInt("deliveryAddressId");
            // A zero id means the order has no sender address, so the shop's default is looked up;
            // if there is none the id stays 0 and is still passed to GetDetailAddressInfo.
            if (dto.DeliveryAddressId == 0)
            {
                Entity address = GetBillDeliveryAddress(dto.ShopId);
                if (address != null) dto.DeliveryAddressId = address.GetInt("id");
            }
            dto.DeliveryAddress = GetDetailAddressInfo(dto.DeliveryAddressId);
            return dto;
        }

        public DataTable GetOrderProduct(DeliveryProductDTO dto)
        {
            // Only the rows of this order, in id order.
            return DbUtil.FindDtBySql("select id, productName, productSellProperty, price, nums, curTotalPrice, productState from bill_orderProduct where bill_order_id={0} order by id", dto.OrderId);
        }

        /// <summary>
        /// The expected times of arrival (dictionary "yjsd").
        /// </summary>
        public DataTable GetExpectedArriveTime()
        {
            return GetDtValueAndNameOfSysEnum(0, "yjsd");
        }

        public DataTable GetLogisticsCompany()
        {
            return GetSelfCreateLogistics();
        }

        /// <summary>
        /// The kinds of sending (value, name).
        /// </summary>
        public DataTable GetlogisticsType()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("value", typeof(int));
            dt.Columns.Add("name", typeof(string));
            // One row per key of LogisticsTypeDictionary, with the enum's integer as value and the
            // dictionary's text as name.
            foreach (LogisticsTypeEnum type in LogisticsTypeDictionary.Instance.Keys) dt.Rows.Add((int)type, LogisticsTypeDictionary.Instance[type]);
            return dt;
        }

        /// <summary>
        /// Sends the order and, when asked, queues the sending's upload. Refused when the order is
        /// not waiting to be sent.
        /// </summary>
        public void SaveDeliveryrProduct(DeliveryProductDTO dto)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                Entity order = new Entity("bill_order", helper).FindByKey(dto.OrderId);
                // The operation is added first because its id links the shipping and the upload
                // task to it.
                int operationId = AddOperation(helper, dto.ShipCompanyId, dto.LogisticsCompany, dto.LogisticsType, dto.DeliveryAddressId, dto.ExpectedArriveTime);
                // A missing waybill number is passed as an empty string.
                Ship(helper, order, operationId, dto.ShipCompanyId, dto.LogisticsCompany, dto.LogisticsType, dto.LogisticsNo ?? "", dto.SellerMessage);
                // The task goes through the same helper, so it is committed or rolled back
                // together with the shipping.
                if (dto.IsUpload) OrderUploadTask.Add(helper, order, OrderUploadTask.Delivery, operationId);
                helper.Commit();
            }
            catch
            {
                // Undoes the operation and the shipping together, then rethrows so the caller sees
                // the failure.
                helper.Rollback();
                throw;
            }
        }
    }
}
