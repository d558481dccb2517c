/*
 * Controller used for batch shipping of orders. Almost every method forwards its arguments to one
 * OrderBatchPostPrdService created when the controller is built, which handles order, address,
 * shipping company and bill lookups. The exception is the list-based SaveDelivery, which chains
 * two service calls: it saves the delivery, then turns the saved records into upload tasks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using NetShop.Client.Service;
using NetShop.OperateUtil;
using DataUtil;
using NetShop.Client.DTO;
using System.Collections;
using System.Transactions;
using NetShop.Common;

namespace NetShop.Client.Controller
{
    public class OrderBatchPostPrdController : BaseController
    {
        /// <summary>
        /// Created when the field is initialized, so every method of this controller shares one
        /// service instance.
        /// </summary>
        OrderBatchPostPrdService service = new OrderBatchPostPrdService();


        /// <summary>
        /// 根据发货地址ID查询地址信息
        /// </summary>
        /// <param name="deliveryAddressId">发货地址ID</param>
        /// <returns>地址信息字符串</returns>
        public string GetDetailAddressInfo(int deliveryAddressId)
        {
            return service.GetDetailAddressInfo(deliveryAddressId);
        }

        /// <summary>
        /// 根据区域ID获取地址信息
        /// </summary>
        /// <param name="districtId">区域ID</param>
        /// <param name="addressStr">地址字符串</param>
        /// <returns>bool，存在为true，否则false</returns>
        public bool GetAddressInfo(int districtId, ref string addressStr)
        {
            // The bool reports whether the district was found; addressStr is passed by ref so the
            // service can write the address text into the caller's variable.
            return service.GetAddressInfo(districtId, ref addressStr);
        }

        /// <summary>
        /// 获取订单信息
        /// </summary>
        /// <param name="orderCode">订单编号</param>
        /// <returns>订单信息实体，error为true表示查询订单表出错</returns>
        public Entity GetOrderInfo(string orderCode)
        {
            // Errors from the order lookup show up in the returned entity, as the doc comment
            // says, and are not thrown here.
            return service.GetOrderInfo(orderCode);
        }


        /// <summary>
        /// 根据订单编号查询订单商品信息
        /// </summary>
        /// <param name="orderCode">订单编号</param>
        /// <returns>订单商品信息</returns>
        public DataTable GetOrderProduct(string orderCode)
        {
            return service.GetOrderProduct(orderCode);
        }

        /// <summary>
        /// 订单发货时根据订单编号查询订单标记信息
        /// </summary>
        /// <param name="orderCode">订单编号</param>
        /// <returns>订单标记信息</returns>
        public DataTable GetSendGoodsRelOrder(string orderCode)
        {
            return service.GetSendGoodsRelOrder(orderCode);
        }

        /// <summary>
        /// 根据店铺的类型（系统标识）获取快递公司信息
        /// </summary>
        /// <param name="sysId">系统标识</param>
        /// <returns>快递公司信息</returns>
        public DataTable GetShipCompany(int sysId)
        {
            return service.GetShipCompany(sysId);
        }

        /// <summary>
        /// 获取腾讯的快递公司列表
        /// </summary>
        public DataTable GetQQShipCompany()
        {
            // Takes no system id, unlike GetShipCompany.
            return service.GetQQShipCompany();
        }


        public DataTable GetSelfCreateLogistics()
        {
            return service.GetSelfCreateLogistics();
        }

        /// <summary>
        /// 根据标记的类型和订单编号查询订单关联表
        /// </summary>
        /// <param name="orderState">标记类型</param>
        /// <param name="orderCodeRel">订单编号</param>
        /// <returns>订单关联实体</returns>
        public Entity GetOrderRel(int orderState, string orderCodeRel)
        {
            return service.GetOrderRel(orderState, orderCodeRel);
        }

        /// <summary>
        /// 根据订单编号查询关联的店铺编号
        /// </summary>
        /// <param name="orderCode">订单编号</param>
        /// <returns>-1失败</returns>
        public int GetShopIdByOrderCode(string orderCode)
        {
            return service.GetShopIdByOrderCode(orderCode);
        }

        /// <summary>
        ///  获取详单中收货地址表信息
        /// </summary>
        /// <param name="orderCode">订单编号</param>
        /// <returns>实体信息</returns>
        public Entity GetBillSendGoodsRelOrder(string orderCode)
        {
            return service.GetBillSendGoodsRelOrder(orderCode);
        }

        /// <summary>
        ///  根据详单id 在详单发货操作员表中查询发货信息
        /// </summary>
        /// <param name="bill_sendGoodsOperation_id">详单发货操作员表id</param>
        /// <returns>实体信息</returns>
        public Entity GetBillSendGoodsOperation(int bill_sendGoodsOperation_id)
        {
            return service.GetBillSendGoodsOperation(bill_sendGoodsOperation_id);
        }

        /// <summary>
        ///  根据店铺ID查询对应的默认发货地址信息
        /// </summary>
        /// <param name="shopId">店铺ID</param>
        /// <returns>发货地址信息</returns>
        public Entity GetBillDeliveryAddress(Int32 shopId)
        {
            return service.GetBillDeliveryAddress(shopId);
        }


        public bool SaveDelivery(IList<string> orderCodeList, IList<string> sellerMessageList, BatchLogisticsUclDTO logisticsDTO,ref string orderIds)
        {
            // orderIds is passed by ref, so the service can write the ids of the saved orders back
            // into the caller's string.
            return service.SaveDelivery(orderCodeList, sellerMessageList, logisticsDTO, ref orderIds);
        }

        /// <summary>
        /// 通过codes获取订单的快递单信息
        /// </summary>
        /// <param name="codes"></param>
        public List<DataRow> GetOrderBillsByCodes(ArrayList codes)
        {
            // The codes are passed as an untyped ArrayList, so the service receives them as
            // objects.
            return service.GetOrderBillsByCodes(codes);
        }

        /// <summary>
        /// 通过orderIds获取订单的快递单信息
        /// </summary>
        public List<DataRow> GetOrderBillsByids(ArrayList orderIds)
        {
            return service.GetOrderBillsByids(orderIds);
        }

        public List<WaitUploadDataDTO> SaveDelivery(List<OrderSaveMessageDTO> orderList, string shopName, int sysid,out Dictionary<int, UploadStateEnum> dicBeginUpload)
        {
            dicBeginUpload = new Dictionary<int, UploadStateEnum>();

            // The delivery is saved first; only records that come back from this save are handed
            // on to upload task creation.
            List<WaitUploadDataDTO> uploadList = service.SaveDelivery(orderList, shopName);
            // uploadList is both the input and the out target, so the method returns the list
            // GetOrderTask writes, together with its dictionary of int keys mapped to
            // UploadStateEnum values.
            dicBeginUpload = service.GetOrderTask(uploadList, out uploadList, sysid);
            return uploadList;
        }

    }
}
