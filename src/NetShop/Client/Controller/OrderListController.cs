/*
 * Serves the order list screen, mostly by forwarding each call one-to-one to OrderListService. The
 * real logic sits in ExcFactInProgessBar, which dispatches on a code string. "GetBindingGrid"
 * loads orders and, for the Standard online order type, strips every row whose orderCode appears
 * in the refund-order table. "GetBindingGridForQQ" loads through the isQQShop overload without
 * that filtering. Either way the resulting table is the only element added to resultList. Several
 * operations come in pairs of overloads taking ids as a string or as an ArrayList. SaveLogisticsNo
 * is the other place with logic of its own: it loops over its list and makes one service call per
 * entry.
 */
using System;
using System.Collections.Generic;
using NetShop.Client.DTO;
using System.Data;
using NetShop.OperateUtil;
using System.Collections;

namespace NetShop.Client.Controller
{
    public class OrderListController:BaseController
    {
        private Service.OrderListService listservice;
        public OrderListController()
        {
            this.listservice = new NetShop.Client.Service.OrderListService();
        }

        public void OnLoad(string controlName,string fileName)
        {
        }

        /// <summary>
        /// gridViewId is passed by ref so the service may hand back the grid's id alongside the
        /// column table.
        /// </summary>
        public DataTable GetGridViewColumns(string controlName,string fileName, ref int gridViewId)
        {
            return this.listservice.GetGridViewColumns(controlName,fileName,ref gridViewId);
        }

        /// <summary>
        /// 调用服务层的方法，根据店铺Id返回订单的统计信息
        /// </summary>
        /// <param name="shopId">店铺Id</param>
        /// <returns>订单的统计信息</returns>
        public DataTable OnGetOrderListCountInfo(int shopId)
        {
            return this.listservice.GetOrderCountInfo(shopId);
        }

        /// <summary>
        /// 调用服务层的方法，根据订单状态和店铺ID返回订单的统计信息
        /// </summary>
        /// <param name="shopId">店铺ID</param>
        /// <param name="state">订单状态</param>
        /// <returns>订单的统计信息</returns>
        public DataTable OnGetOrderListCountInfoByState(int shopId, int state)
        {
            return this.listservice.GetOrderCountInfoByOrderState(shopId, state);
        }

        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;
            // Publishes the inherited ExcText as the current operation text before any work
            // starts.
            this.CurOpereateInfo = ExcText;
            if (excCode == "GetBindingGrid")
            {
                // argArr[0] must be an OrderListDTO; any other type makes as return null and the
                // next lines throw NullReferenceException.
                OrderListDTO orderListdto = argArr[0] as OrderListDTO;
                DataTable dt = this.OnBindingGrid(orderListdto);

                // Refund filtering applies only to the Standard type; any other type gets the
                // table unfiltered.
                if ((OnlineOrderTypeEnum)orderListdto.OnlineOrderType == OnlineOrderTypeEnum.Standard)
                {
                    DataTable dtRefountmentOrder = this.listservice.GetRefountmentOrder();

                    for (int i = 0; i < dtRefountmentOrder.Rows.Count; i++)
                    {
                        // Single quotes are doubled so the Select filter stays well-formed, e.g.
                        // code A'1 becomes orderCode='A''1'. Select returns an array, so its rows
                        // can be removed from dt while looping over it.
                        DataRow[] rows = dt.Select("orderCode='" + dtRefountmentOrder.Rows[i]["orderCode"].ToString().Replace("'", "''") + "'");
                        for (int j = 0; j < rows.Length; j++)
                        {
                            // Every matching row is removed, so duplicate order codes in dt all
                            // disappear.
                            dt.Rows.Remove(rows[j]);
                        }
                    }
                }

                resultList.Add(dt);
            }
            else if (excCode == "GetBindingGridForQQ")
            {
                OrderListDTO orderListdto = argArr[0] as OrderListDTO;
                // The QQ branch skips refund filtering and passes isQQShop = true; an unknown
                // excCode leaves resultList empty.
                DataTable dt = this.OnBindingGrid(orderListdto, true);
                resultList.Add(dt);
            }

        }

        /// <summary>
        /// Count counterpart of OnBindingGrid, taking the same DTO, with a matching isQQShop
        /// overload below.
        /// </summary>
        public int GetOrderByOrderListDTOCount(OrderListDTO orderlistdto)
        {
            return this.listservice.GetOrderByOrderListDTOCount(orderlistdto);
        }

        public int GetOrderByOrderListDTOCount(OrderListDTO orderlistdto, bool isQQShop)
        {
            return this.listservice.GetOrderByOrderListDTOCount(orderlistdto, isQQShop);
        }

        public DataTable OnBindingGrid(OrderListDTO orderlistdto)
        {
            DataTable dt = this.listservice.GetOrderByOrderListDTO(orderlistdto);
            return dt;
        }
        public DataTable OnBindingGrid(OrderListDTO orderlistdto, bool isQQShop)
        {
            DataTable dt = this.listservice.GetOrderByOrderListDTO(orderlistdto, isQQShop);
            return dt;
        }


        /// <summary>
        /// 获得订单的详细url
        /// </summary>
        /// <param name="row"></param>
        /// <param name="url"></param>
        public void OnCheckOrderDetail(DataRow row, ref string url)
        {
            // The incoming url value is overwritten with the service result.
            url = this.listservice.GetUrl(row);
        }

        /// <summary>
        /// The service fills dt and sysid through the ref parameters; the overload below fills only
        /// sysid.
        /// </summary>
        public void OnChangeButtonState(object shopid, object billId, ref System.DateTime dt, ref int sysid)
        {
            this.listservice.GetSysId(shopid, billId, ref dt, ref sysid);
        }

        public void OnChangeButtonState(object shopid, ref int sysid)
        {
            this.listservice.GetSysId(shopid, ref sysid);
        }

        public void OnSaveGridColumns(string columnName,bool visible)
        {
            this.listservice.SaveGridColumns(columnName,visible);
        }
        public void OnRefresh(string ids,ref DataTable dt)
        {
            // dt is replaced with the service result; the table passed in is not changed by this
            // line.
            dt = this.listservice.GetSpecialOrders(ids);
        }

        /// <summary>
        /// 打印后修改 是否打印
        /// </summary>
        /// <param name="ids"></param>
        public void ModifyPrint(string ids)
        {
            this.listservice.ModifyIsPrint(ids);
            
        }
        /// <summary>
        /// 打印后修改 是否打印
        /// </summary>
        /// <param name="orderCodes"></param>
        public void ModifyPrint(ArrayList orderCodes)
        {
            // Same update as the string overload, but with order codes in an ArrayList.
            this.listservice.ModifyIsPrint(orderCodes);
        }


        public void newDownload(IList<DownloadTaskDTO> IDownloadTaskDTO)
        {
            this.listservice.newDownload(IDownloadTaskDTO);
        }

        public DataTable GetBillOrderPros(string orderCode)
        {
            return this.listservice.GetBillOrderPros(orderCode);
        }


        /// <summary>
        /// 打印物流单时候修改
        /// </summary>
        /// <param name="ids"></param>
        public void ModifyIsDeliveryPrint(string ids)
        {
            this.listservice.ModifyIsDeliveryPrint(ids);

        }
        /// <summary>
        /// 打印物流单时候修改
        /// </summary>
        /// <param name="orderCodes"></param>
        public void ModifyIsDeliveryPrint(ArrayList orderCodes)
        {
            // ArrayList overload of the delivery-print update, keyed by order codes.
            this.listservice.ModifyIsDeliveryPrint(orderCodes);
        }

        public int GetDeliveryAddressIdById(int orderid)
        {
            return this.listservice.GetDeliveryAddressIdById(orderid);
        }

        public DataTable GetExportExcelOrder(string ids, int tabIndex)
        {
            return this.listservice.GetExportExcelOrder(ids, tabIndex);
        }

        //获取是否评价完毕
        public bool GetAppraiseDate(string id)
        {
            return this.listservice.GetAppraiseDate(id);
        }

        public void DelOrders(string ids)
        {
            this.listservice.DelOrders(ids);
        } 
        //获取订单是否有退货
        public int GetBillReturnState(int orderid)
        {
            return this.listservice.GetBillReturnState(orderid);
        }


        /// <summary>
        /// 保存物流公司-物流运单号
        /// </summary>
        /// <param name="dtoList"></param>
        public void SaveLogisticsNo(List<OrderSaveMessageDTO> dtoList)
        {
            // One service call per DTO, in list order; an exception stops the loop after the
            // earlier calls were already made.
            foreach (OrderSaveMessageDTO dto in dtoList)
            {
                this.listservice.SaveLogisticsNo(dto);
            }
        }

        public string GetLogisticsNoRule(int shipCompanyId)
        {
            return this.listservice.GetLogisticsNoRule(shipCompanyId);
        }
        public DataUtil.Entity GetShipCompany(int shopCompanyId)
        {
            return this.listservice.GetShipCompany(shopCompanyId);
        }
        public string GetSysShipCompany(int logisticsCompanyId)
        {
            return this.listservice.GetSysShipCompany(logisticsCompanyId);
        }
        public void SaveLastMailNo(string logistNum, int shopCompanyId)
        {
            this.listservice.SaveLastMailNo(logistNum, shopCompanyId);
        }
        public void UpdateInvoice(List<string> ids)
        {
            this.listservice.UpdateInvoice(ids);
        }
    }
}
