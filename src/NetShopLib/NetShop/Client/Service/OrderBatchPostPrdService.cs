using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Sends orders: each sending is a bill_sendGoodsOperation (courier, kind, sender's address)
    /// and marks each order sent with a bill_sendGoodsRelOrder row; the orders wait for the buyer
    /// then. Only orders waiting for the seller to send can be sent.
    /// </summary>
    public class OrderBatchPostPrdService : BaseService
    {
        /// <summary>
        /// Days from sending until the receipt is taken as confirmed.
        /// </summary>
        public const int ReceiveDays = 10;

        private readonly DeliveryAddressService addressService = new DeliveryAddressService();

        public string GetDetailAddressInfo(int deliveryAddressId)
        {
            return addressService.GetDetailAddressInfo(deliveryAddressId);
        }

        public bool GetAddressInfo(int districtId, ref string addressStr)
        {
            return addressService.GetAddressInfo(districtId, ref addressStr);
        }

        public Entity GetOrderInfo(string orderCode)
        {
            return new Entity("bill_order").GetFirstByWhere("orderCode={0}", orderCode);
        }

        public DataTable GetOrderProduct(string orderCode)
        {
            return DbUtil.FindDtBySql("select p.* from bill_orderProduct p inner join bill_order o on o.id=p.bill_order_id where o.orderCode={0} order by p.id", orderCode);
        }

        /// <summary>
        /// The marks of the order's sendings.
        /// </summary>
        public DataTable GetSendGoodsRelOrder(string orderCode)
        {
            return DbUtil.FindDtBySql("select * from bill_sendGoodsRelOrder where orderCode={0} order by id", orderCode);
        }

        /// <summary>
        /// The platform's logistics companies.
        /// </summary>
        public DataTable GetShipCompany(int sysId)
        {
            return DbUtil.FindDtBySql("select * from sys_logisticsCompany where sysId={0} order by id", sysId);
        }

        public DataTable GetQQShipCompany()
        {
            return GetShipCompany((int)SysInfoEnum.QQBuy);
        }

        /// <summary>
        /// The couriers of the program's own list.
        /// </summary>
        public DataTable GetSelfCreateLogistics()
        {
            return DbUtil.FindDtBySql("select * from sys_shipCompany order by id");
        }

        public Entity GetOrderRel(int orderState, string orderCodeRel)
        {
            return new Entity("bill_sendGoodsRelOrder").GetFirstByWhere("orderState={0} and orderCode={1} order by id desc", orderState, orderCodeRel);
        }

        /// <summary>
        /// The shop of the order; -1 when there is no such order.
        /// </summary>
        public int GetShopIdByOrderCode(string orderCode)
        {
            Entity order = GetOrderInfo(orderCode);
            return order == null ? -1 : order.GetInt("shopId");
        }

        /// <summary>
        /// The latest sending mark of the order, with the receiver's address.
        /// </summary>
        public Entity GetBillSendGoodsRelOrder(string orderCode)
        {
            return new Entity("bill_sendGoodsRelOrder").GetFirstByWhere("orderCode={0} order by id desc", orderCode);
        }

        public Entity GetBillSendGoodsOperation(int bill_sendGoodsOperation_id)
        {
            return new Entity("bill_sendGoodsOperation").FindByKey(bill_sendGoodsOperation_id);
        }

        /// <summary>
        /// The shop's default sender's address, else its first one.
        /// </summary>
        public Entity GetBillDeliveryAddress(int shopId)
        {
            return new Entity("sys_deliveryAddress").GetFirstByWhere("shopId={0} order by isDefault desc, id", shopId);
        }

        /// <summary>
        /// Sends the orders with one setting, each with its seller's message (same order as the
        /// codes) and the waybill number it has; orderIds gives the sent orders' ids ("1,2").
        /// Refused as a whole when an order is not waiting to be sent.
        /// </summary>
        public bool SaveDelivery(IList<string> orderCodeList, IList<string> sellerMessageList, BatchLogisticsUclDTO logisticsDTO, ref string orderIds)
        {
            List<int> ids = new List<int>();
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                int operationId = AddOperation(helper, logisticsDTO.ShipCompanyId, logisticsDTO.LogisticsCompany, logisticsDTO.LogisticsType, logisticsDTO.DeliveryAddressId, null);
                for (int i = 0; i < orderCodeList.Count; i++)
                {
                    Entity order = new Entity("bill_order", helper).GetFirstByWhere("orderCode={0}", orderCodeList[i]);
                    string message = sellerMessageList != null && i < sellerMessageList.Count ? sellerMessageList[i] : null;
                    Ship(helper, order, operationId, logisticsDTO.ShipCompanyId, logisticsDTO.LogisticsCompany, logisticsDTO.LogisticsType, null, message);
                    if (logisticsDTO.IsUpload) OrderUploadTask.Add(helper, order, OrderUploadTask.Delivery, operationId);
                    ids.Add(order.GetInt("id"));
                }
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
            orderIds = string.Join(",", ids);
            return ids.Count > 0;
        }

        /// <summary>
        /// Sends each order with its own courier, waybill number and message; gives the records
        /// to upload, one per order. Refused as a whole when an order is not waiting to be sent.
        /// </summary>
        public List<WaitUploadDataDTO> SaveDelivery(List<OrderSaveMessageDTO> orderList, string shopName)
        {
            List<WaitUploadDataDTO> result = new List<WaitUploadDataDTO>();
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                foreach (OrderSaveMessageDTO dto in orderList)
                {
                    Entity order = new Entity("bill_order", helper).FindByKey(dto.OrderId);
                    int type = order == null ? 0 : order.GetInt("shippingType");
                    int operationId = AddOperation(helper, dto.ShipCompanyId, dto.LogisticsCompany, type, order == null ? 0 : order.GetInt("deliveryAddressId"), null);
                    Ship(helper, order, operationId, dto.ShipCompanyId, dto.LogisticsCompany, type, dto.LogisticsNo, dto.SellerMessage);
                    WaitUploadDataDTO data = OrderUploadTask.NewData(order, OrderUploadTask.Delivery, operationId);
                    data.ShopName = shopName;
                    result.Add(data);
                }
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
            return result;
        }

        /// <summary>
        /// Queues the uploads of the sendings and gives each new task with the state it starts
        /// in. An Amazon shop's sendings (sysid 5) are not queued here but given back in
        /// remainList, for the upload screen to gather into one task.
        /// </summary>
        public Dictionary<int, UploadStateEnum> GetOrderTask(List<WaitUploadDataDTO> uploadList, out List<WaitUploadDataDTO> remainList, int sysid)
        {
            Dictionary<int, UploadStateEnum> tasks = new Dictionary<int, UploadStateEnum>();
            remainList = new List<WaitUploadDataDTO>();
            if (sysid == (int)SysInfoEnum.AMAZON)
            {
                remainList.AddRange(uploadList);
                return tasks;
            }
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                foreach (WaitUploadDataDTO data in uploadList)
                {
                    tasks.Add(OrderUploadTask.Add(helper, data), UploadStateEnum.WaitUpload);
                }
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
            return tasks;
        }

        /// <summary>
        /// The orders of the codes with what a courier bill needs.
        /// </summary>
        public List<DataRow> GetOrderBillsByCodes(ArrayList codes)
        {
            if (codes.Count == 0) return new List<DataRow>();
            string marks = string.Join(",", Enumerable.Range(0, codes.Count).Select(i => "{" + i + "}"));
            return DbUtil.FindDtBySql(BillColumns + " where o.orderCode in (" + marks + ") order by o.id", codes.ToArray()).Rows.Cast<DataRow>().ToList();
        }

        public List<DataRow> GetOrderBillsByids(ArrayList orderIds)
        {
            string ids = string.Join(",", orderIds.Cast<object>().Select(CommonUtil.DataConvert.ToInt));
            if (ids.Length == 0) ids = "0";
            return DbUtil.FindDtBySql(BillColumns + " where o.id in (" + ids + ") order by o.id").Rows.Cast<DataRow>().ToList();
        }

        private const string BillColumns = "select o.id, o.shopId, o.orderCode, o.buyerNick, o.receiverName, o.receiverDistrictId, o.receiverDistrict, o.receiverStreetAddress,"
            + " o.receiverZip, o.receiverPhone, o.receiverMobile, o.shipCompanyId, o.logisticsCompany, o.logisticsNo, o.deliveryAddressId, o.sellerMessage from bill_order o";

        /// <summary>
        /// Adds a sending; gives its id.
        /// </summary>
        protected static int AddOperation(IDbHelper helper, int shipCompanyId, string logisticsCompany, int logisticsType, int deliveryAddressId, string expectedArriveTime)
        {
            Entity operation = new Entity("bill_sendGoodsOperation", helper);
            operation["shipCompanyId"] = shipCompanyId;
            operation["logisticsCompany"] = logisticsCompany;
            operation["logisticsType"] = logisticsType;
            operation["deliveryAddressId"] = deliveryAddressId;
            operation["expectedArriveTime"] = expectedArriveTime;
            operation["operator"] = UserName;
            operation["operateTime"] = DateTime.Now;
            return operation.Insert();
        }

        /// <summary>
        /// Marks the order sent by the sending; a waybill number or message that is null leaves
        /// the order's own. Refused when the order is not waiting to be sent.
        /// </summary>
        protected static void Ship(IDbHelper helper, Entity order, int operationId, int shipCompanyId, string logisticsCompany, int logisticsType, string logisticsNo, string sellerMessage)
        {
            if (order == null) throw new ArgumentException("没有这个订单");
            if (OrderStatusGetter.GetOrderStatus(order["state"]) != OrderStatusEnum.WaitSellerSend)
            {
                throw new InvalidOperationException("订单" + order.GetString("orderCode") + "不是等待卖家发货的订单，不能发货");
            }
            DateTime now = DateTime.Now;
            Entity operation = new Entity("bill_sendGoodsOperation", helper).FindByKey(operationId);
            order["state"] = (int)OrderStatusEnum.WaitBuyerConfirm;
            order["shipCompanyId"] = shipCompanyId;
            order["logisticsCompany"] = logisticsCompany;
            order["shippingType"] = logisticsType;
            order["deliveryAddressId"] = operation.GetInt("deliveryAddressId");
            if (logisticsNo != null) order["logisticsNo"] = logisticsNo;
            if (sellerMessage != null) order["sellerMessage"] = sellerMessage;
            order["consignTime"] = now;
            order["receiveEndTime"] = now.AddDays(ReceiveDays);
            order["modifyTime"] = now;
            order.UpdateByKey();
            helper.ExecuteNonQuery("update bill_orderProduct set productState={0} where bill_order_id={1} and productState={2}",
                (int)OrderProductStatusEnum.WaitBuyerConfirm, order.GetInt("id"), (int)OrderProductStatusEnum.WaitSellerSend);
            Entity rel = new Entity("bill_sendGoodsRelOrder", helper);
            rel["bill_sendGoodsOperation_id"] = operationId;
            rel["bill_order_id"] = order.GetInt("id");
            rel["orderCode"] = order.GetString("orderCode");
            rel["orderState"] = (int)OrderStatusEnum.WaitBuyerConfirm;
            rel["logisticsNo"] = order.GetString("logisticsNo");
            rel["receiverName"] = order.GetString("receiverName");
            rel["receiverAddress"] = (order.GetString("receiverDistrict") + " " + order.GetString("receiverStreetAddress")).Trim();
            rel["receiverPhone"] = string.IsNullOrEmpty(order.GetString("receiverMobile")) ? order.GetString("receiverPhone") : order.GetString("receiverMobile");
            rel.Insert();
        }
    }
}
