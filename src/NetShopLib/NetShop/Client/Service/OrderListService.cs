using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The order list: the user's orders (bill_order of the user's shops) by query, counts, the
    /// grid's columns, print and invoice marks, waybill numbers, export, delete and download tasks.
    /// </summary>
    public class OrderListService : BaseService
    {
        /// <summary>
        /// The grid whose columns GetGridViewColumns read last; SaveGridColumns changes its columns.
        /// </summary>
        private int gridViewId;

        /// <summary>
        /// Orders of the user's shops; {0} is the user.
        /// </summary>
        protected const string FromUserOrders = " from bill_order o inner join sys_shop s on s.id=o.shopId where s.isDelete=0 and s.sszgUserName={0}";

        private const string ListColumns = "select o.id, o.shopId, s.name as shopName, s.sysId, o.orderCode, o.buyerNick, o.state, o.payment, o.postFee, o.tradeTime,"
            + " o.receiverName, o.logisticsCompany, o.logisticsNo, o.orderRemark, o.sellerMessage, o.receiveEndTime, o.isPrint, o.isDeliveryPrint, o.isInvoice, o.isAppraise";

        /// <summary>
        /// A list of ids given as text ("1,2,3"), each read as a number; "0" when empty.
        /// </summary>
        protected static string IdList(IEnumerable<string> ids)
        {
            string list = string.Join(",", ids.Where(s => s != null && s.Trim().Length > 0).Select(s => DataConvert.ToInt(s)));
            return list.Length == 0 ? "0" : list;
        }

        protected static string IdList(string ids)
        {
            return IdList((ids ?? "").Split(','));
        }

        #region grid columns
        public DataTable GetGridViewColumns(string controlName, string fileName, ref int gridViewId)
        {
            gridViewId = DbUtil.GetIntBySql("select id from sys_gridView where controlName={0} and fileName={1}", controlName, fileName);
            this.gridViewId = gridViewId;
            return DbUtil.FindDtBySql("select * from sys_gridViewColumn where gridViewId={0} order by sortIndex, id", gridViewId);
        }

        public void SaveGridColumns(string columnName, bool visible)
        {
            DbUtil.ExecuteSql("update sys_gridViewColumn set isSelect={0} where gridViewId={1} and columnName={2}", visible ? 1 : 0, gridViewId, columnName);
        }
        #endregion

        #region counts
        /// <summary>
        /// The number of orders per state of the shop (0: every shop of the user).
        /// </summary>
        public DataTable GetOrderCountInfo(int shopId)
        {
            return CountByState(shopId, -1);
        }

        public DataTable GetOrderCountInfoByOrderState(int shopId, int state)
        {
            return CountByState(shopId, state);
        }

        private DataTable CountByState(int shopId, int state)
        {
            DataTable dt = DbUtil.FindDtBySql("select o.state, count(*) as orderCount" + FromUserOrders
                + " and ({1}=0 or o.shopId={1}) and ({2}=-1 or o.state={2}) group by o.state order by o.state", UserName, shopId, state);
            AddStateName(dt);
            return dt;
        }

        /// <summary>
        /// Adds the column stateName: the shown name of the column state.
        /// </summary>
        protected static void AddStateName(DataTable dt)
        {
            dt.Columns.Add("stateName", typeof(string));
            foreach (DataRow row in dt.Rows)
            {
                string name;
                if (OrderStateDictionary.Instance.TryGetValue(OrderStatusGetter.GetOrderStatus(row["state"]), out name)) row["stateName"] = name;
            }
        }
        #endregion

        #region the list
        /// <summary>
        /// The codes of the user's orders with a refund under way.
        /// </summary>
        public DataTable GetRefountmentOrder()
        {
            return DbUtil.FindDtBySql("select distinct o.orderCode" + FromUserOrders + " and " + RefundUnderWay, UserName);
        }

        private static readonly string RefundUnderWay = "exists (select 1 from bill_refundment r where r.bill_order_id=o.id and r.refundState not in ("
            + (int)RefundStateEnum.Closed + "," + (int)RefundStateEnum.Success + "))";

        public int GetOrderByOrderListDTOCount(OrderListDTO orderlistdto)
        {
            return GetOrderByOrderListDTOCount(orderlistdto, IsQQShop(orderlistdto.ShopId));
        }

        public int GetOrderByOrderListDTOCount(OrderListDTO orderlistdto, bool isQQShop)
        {
            List<object> args = new List<object> { UserName };
            string where = Where(orderlistdto, isQQShop, args);
            return DbUtil.GetIntBySql("select count(*)" + FromUserOrders + where, args.ToArray());
        }

        public DataTable GetOrderByOrderListDTO(OrderListDTO orderlistdto)
        {
            return GetOrderByOrderListDTO(orderlistdto, IsQQShop(orderlistdto.ShopId));
        }

        /// <summary>
        /// The orders of the query, the newest first; isQQShop keeps only the QQ buy shops' orders.
        /// </summary>
        public DataTable GetOrderByOrderListDTO(OrderListDTO orderlistdto, bool isQQShop)
        {
            return FindOrders(orderlistdto, isQQShop, null);
        }

        /// <summary>
        /// The orders of the query that also meet the condition (over the bill_order o), one page
        /// of them when the query has a page size.
        /// </summary>
        protected DataTable FindOrders(OrderListDTO dto, bool isQQShop, string condition)
        {
            List<object> args = new List<object> { UserName };
            string sql = ListColumns + FromUserOrders + Where(dto, isQQShop, args);
            if (!string.IsNullOrEmpty(condition)) sql += " and (" + condition + ")";
            sql += " order by o.tradeTime desc, o.id desc";
            if (dto.PageSize > 0)
            {
                sql += " limit {" + args.Count + "} offset {" + (args.Count + 1) + "}";
                args.Add(dto.PageSize);
                args.Add((Math.Max(dto.PageIndex, 1) - 1) * dto.PageSize);
            }
            DataTable dt = DbUtil.FindDtBySql(sql, args.ToArray());
            AddStateName(dt);
            return dt;
        }

        private static string Where(OrderListDTO dto, bool isQQShop, List<object> args)
        {
            string where = "";
            if (dto.ShopId > 0) where += Arg(" and o.shopId={0}", dto.ShopId, args);
            if (dto.State >= 0) where += Arg(" and o.state={0}", dto.State, args);
            if (!string.IsNullOrEmpty(dto.OrderCode)) where += Arg(" and o.orderCode like '%{0}%'", dto.OrderCode.Trim(), args);
            if (!string.IsNullOrEmpty(dto.BuyerNick)) where += Arg(" and o.buyerNick like '%{0}%'", dto.BuyerNick.Trim(), args);
            if (dto.TradeTimeStart.HasValue) where += Arg(" and o.tradeTime>={0}", dto.TradeTimeStart.Value, args);
            if (dto.TradeTimeEnd.HasValue) where += Arg(" and o.tradeTime<={0}", dto.TradeTimeEnd.Value, args);
            if (isQQShop) where += " and s.sysId=" + (int)SysInfoEnum.QQBuy;
            if (dto.OnlineOrderType == (int)OnlineOrderTypeEnum.Refundment) where += " and " + RefundUnderWay;
            return where;
        }

        /// <summary>
        /// The condition with its {0} numbered after the arguments so far, and the value added.
        /// </summary>
        private static string Arg(string condition, object value, List<object> args)
        {
            args.Add(value);
            return condition.Replace("{0}", "{" + (args.Count - 1) + "}");
        }

        private static bool IsQQShop(int shopId)
        {
            return shopId > 0 && DbUtil.GetIntBySql("select sysId from sys_shop where id={0}", shopId) == (int)SysInfoEnum.QQBuy;
        }

        /// <summary>
        /// The orders of the ids ("1,2,3") as the list shows them.
        /// </summary>
        public DataTable GetSpecialOrders(string ids)
        {
            DataTable dt = DbUtil.FindDtBySql(ListColumns + FromUserOrders + " and o.id in (" + IdList(ids) + ") order by o.tradeTime desc, o.id desc", UserName);
            AddStateName(dt);
            return dt;
        }
        #endregion

        #region an order
        /// <summary>
        /// The order's page at its platform.
        /// </summary>
        public string GetUrl(DataRow row)
        {
            int sysId = DbUtil.GetIntBySql("select sysId from sys_shop where id={0}", DataConvert.ToInt(row["shopId"]));
            return PlatformApi.SiteUrl(SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(sysId))) + "store/orders/" + Uri.EscapeDataString(DataConvert.ToString(row["orderCode"]));
        }

        /// <summary>
        /// The platform of the shop and the order's trade time.
        /// </summary>
        public void GetSysId(object shopid, object billId, ref DateTime dt, ref int sysid)
        {
            GetSysId(shopid, ref sysid);
            Entity order = new Entity("bill_order").FindByKey(DataConvert.ToInt(billId));
            if (order != null) dt = order.GetDateTime("tradeTime");
        }

        public void GetSysId(object shopid, ref int sysid)
        {
            sysid = DbUtil.GetIntBySql("select sysId from sys_shop where id={0}", DataConvert.ToInt(shopid));
        }

        /// <summary>
        /// The products of the order, with the short name of each in its shop.
        /// </summary>
        public DataTable GetBillOrderPros(string orderCode)
        {
            return DbUtil.FindDtBySql("select p.*, n.shortName from bill_orderProduct p inner join bill_order o on o.id=p.bill_order_id"
                + " left join sys_itemShortName n on n.shopId=o.shopId and n.itemName=p.productName where o.orderCode={0} order by p.id", orderCode);
        }

        public int GetDeliveryAddressIdById(int orderid)
        {
            return DbUtil.GetIntBySql("select deliveryAddressId from bill_order where id={0}", orderid);
        }

        /// <summary>
        /// Whether the order is rated.
        /// </summary>
        public bool GetAppraiseDate(string id)
        {
            return DbUtil.GetIntBySql("select isAppraise from bill_order where id={0}", DataConvert.ToInt(id)) == 1;
        }

        /// <summary>
        /// The number of refunds of the order (0: none).
        /// </summary>
        public int GetBillReturnState(int orderid)
        {
            return DbUtil.GetIntBySql("select count(*) from bill_refundment where bill_order_id={0}", orderid);
        }
        #endregion

        #region marks
        public void ModifyIsPrint(string ids)
        {
            DbUtil.ExecuteSql("update bill_order set isPrint=1 where id in (" + IdList(ids) + ")");
        }

        public void ModifyIsPrint(ArrayList orderCodes)
        {
            SetByOrderCodes("isPrint", orderCodes);
        }

        public void ModifyIsDeliveryPrint(string ids)
        {
            DbUtil.ExecuteSql("update bill_order set isDeliveryPrint=1 where id in (" + IdList(ids) + ")");
        }

        public void ModifyIsDeliveryPrint(ArrayList orderCodes)
        {
            SetByOrderCodes("isDeliveryPrint", orderCodes);
        }

        private static void SetByOrderCodes(string column, ArrayList orderCodes)
        {
            if (orderCodes.Count == 0) return;
            string marks = string.Join(",", Enumerable.Range(0, orderCodes.Count).Select(i => "{" + i + "}"));
            DbUtil.ExecuteSql("update bill_order set " + column + "=1 where orderCode in (" + marks + ")", orderCodes.ToArray());
        }

        /// <summary>
        /// Marks the orders as invoiced.
        /// </summary>
        public void UpdateInvoice(List<string> ids)
        {
            DbUtil.ExecuteSql("update bill_order set isInvoice=1 where id in (" + IdList(ids) + ")");
        }
        #endregion

        #region waybill numbers
        /// <summary>
        /// Saves the courier and waybill number on the order; a number that does not match the
        /// courier's rule is refused.
        /// </summary>
        public void SaveLogisticsNo(OrderSaveMessageDTO dto)
        {
            string rule = GetLogisticsNoRule(dto.ShipCompanyId);
            string no = (dto.LogisticsNo ?? "").Trim();
            if (!string.IsNullOrEmpty(rule) && !Regex.IsMatch(no, rule))
            {
                throw new ArgumentException("订单" + dto.OrderCode + "的运单号" + no + "不符合" + dto.LogisticsCompany + "的单号规则");
            }
            DbUtil.ExecuteSql("update bill_order set shipCompanyId={0}, logisticsCompany={1}, logisticsNo={2} where id={3}",
                dto.ShipCompanyId, dto.LogisticsCompany, no, dto.OrderId);
        }

        /// <summary>
        /// The courier's waybill number rule: a regular expression a number must match.
        /// </summary>
        public string GetLogisticsNoRule(int shipCompanyId)
        {
            return DbUtil.GetStringBySql("select logisticsNoRule from sys_shipCompany where id={0}", shipCompanyId);
        }

        public Entity GetShipCompany(int shopCompanyId)
        {
            return new Entity("sys_shipCompany").FindByKey(shopCompanyId);
        }

        /// <summary>
        /// The courier of a platform's logistics company.
        /// </summary>
        public string GetSysShipCompany(int logisticsCompanyId)
        {
            return DbUtil.GetStringBySql("select c.name from sys_logisticsCompany l inner join sys_shipCompany c on c.id=l.shipCompanyId where l.id={0}", logisticsCompanyId);
        }

        /// <summary>
        /// Keeps the courier's last used waybill number.
        /// </summary>
        public void SaveLastMailNo(string logistNum, int shopCompanyId)
        {
            DbUtil.ExecuteSql("update sys_shipCompany set lastMailNo={0} where id={1}", logistNum, shopCompanyId);
        }
        #endregion

        /// <summary>
        /// Queues the download tasks.
        /// </summary>
        public void newDownload(IList<DownloadTaskDTO> IDownloadTaskDTO)
        {
            foreach (DownloadTaskDTO dto in IDownloadTaskDTO)
            {
                Entity task = new Entity("sys_downloadTask");
                task["shopId"] = dto.ShopId;
                task["contentType"] = dto.ContentType;
                task["state"] = 0;
                task["createTime"] = DateTime.Now;
                task.Insert();
            }
        }

        /// <summary>
        /// The orders of the ids for export: tabIndex 0 the orders, 1 their products.
        /// </summary>
        public DataTable GetExportExcelOrder(string ids, int tabIndex)
        {
            string idList = IdList(ids);
            if (tabIndex == 1)
            {
                return DbUtil.FindDtBySql("select p.orderCode as 订单编号, p.productName as 商品名称, p.productSellProperty as 商品属性, p.skuOuterCode as 商家编码,"
                    + " p.price as 单价, p.nums as 数量, p.curTotalPrice as 实收款 from bill_orderProduct p where p.bill_order_id in (" + idList + ") order by p.bill_order_id, p.id");
            }
            return DbUtil.FindDtBySql("select o.orderCode as 订单编号, s.name as 店铺, o.buyerNick as 买家, o.payment as 实收款, o.postFee as 运费, o.tradeTime as 下单时间,"
                + " o.receiverName as 收货人, o.receiverDistrict as 收货地区, o.receiverStreetAddress as 收货地址, o.receiverMobile as 手机, o.logisticsCompany as 物流公司,"
                + " o.logisticsNo as 运单号, o.orderRemark as 备注" + FromUserOrders + " and o.id in (" + idList + ") order by o.id", UserName);
        }

        /// <summary>
        /// Deletes the orders with their products, ratings and shipping marks.
        /// </summary>
        public void DelOrders(string ids)
        {
            string idList = IdList(ids);
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                helper.ExecuteNonQuery("delete from bill_orderProduct where bill_order_id in (" + idList + ")");
                helper.ExecuteNonQuery("delete from bill_appraise where bill_order_id in (" + idList + ")");
                helper.ExecuteNonQuery("delete from bill_sendGoodsRelOrder where bill_order_id in (" + idList + ")");
                helper.ExecuteNonQuery("delete from bill_order where id in (" + idList + ")");
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }
    }
}
