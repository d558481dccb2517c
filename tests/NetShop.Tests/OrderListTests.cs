/*
 * Exercises the order list controller and presenter on orders created through OrderTestBase.
 * Filtering and per-state counts are checked, along with how open refunds and other users' shops
 * are kept out of the standard list. The tests also cover the print, delivery-print and invoice
 * flags, saving logistics numbers against a courier's format rule, grid column settings, deleting,
 * exporting, queueing downloads and building an order's platform link. A small view stub records
 * what the presenter hands back for complaints.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShopClientIView;
using NetShopClientPresenter;
using Xunit;

namespace NetShop.Tests
{
    public class OrderListTests : OrderTestBase
    {
        /// <summary>
        /// Calls GetBindingGrid by name through Run, fails the test unless the call succeeded, and
        /// returns the first result, which is the grid table.
        /// </summary>
        private static DataTable Bind(OrderListController controller, OrderListDTO dto)
        {
            NetShop.Common.ExcResult r = Run(controller, "GetBindingGrid", dto);
            Assert.True(r.ExcSuc);
            return (DataTable)r.ResultList[0];
        }

        [Fact]
        public void GetBindingGrid_ListsTheOrdersOfAState_AndCountsPerState()
        {
            int shopId = AddShop(1);
            AddOrder(shopId, "T1", 1);
            AddOrder(shopId, "T2", 1);
            // Two orders in state 1 and one in state 0 give the counts checked below: 2 for state
            // 1, 1 for state 0, and 3 in all.
            AddOrder(shopId, "T3", 0);
            OrderListController controller = new OrderListController();

            DataTable dt = Bind(controller, new OrderListDTO { ShopId = shopId, State = 1 });

            // Row order is not part of what is checked, so the codes are sorted before comparing.
            Assert.Equal(new[] { "T1", "T2" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["orderCode"]).OrderBy(c => c));
            Assert.All(dt.Rows.Cast<DataRow>(), r => Assert.Equal("等待卖家发货", r["stateName"]));
            DataTable counts = controller.OnGetOrderListCountInfo(shopId);
            Assert.Equal(2, counts.Rows.Cast<DataRow>().Single(r => (int)r["state"] == 1)["orderCount"]);
            Assert.Equal(1, controller.OnGetOrderListCountInfoByState(shopId, 0).Rows[0]["orderCount"]);
            // An empty DTO applies no state or shop filter, so all three orders are counted.
            Assert.Equal(3, controller.GetOrderByOrderListDTOCount(new OrderListDTO()));
        }

        [Fact]
        public void GetBindingGrid_StandardLeavesOutRefundsUnderWay_RefundmentListsOnlyThem_AndOtherUsersOrdersStayOut()
        {
            int shopId = AddShop(1);
            int refunded = AddOrder(shopId, "T1", 2);
            int closedRefund = AddOrder(shopId, "T2", 2);
            AddOrder(shopId, "T3", 2);
            int other = AddShop(1, "other");
            // Giving the second shop another sszgUserName puts its order X1 under someone else, so
            // neither list may show it.
            DbUtil.ExecuteSql("update sys_shop set sszgUserName='someone' where id={0}", other);
            AddOrder(other, "X1", 2);
            // T1 gets a refund in state 0 and T2 one in state 4.
            foreach (var r in new[] { Tuple.Create(refunded, "T1", 0), Tuple.Create(closedRefund, "T2", 4) })
            {
                Insert("bill_refundment", "bill_order_id", r.Item1, "orderCode", r.Item2, "refundState", r.Item3);
            }
            OrderListController controller = new OrderListController();

            DataTable standard = Bind(controller, new OrderListDTO());
            DataTable refunds = Bind(controller, new OrderListDTO { OnlineOrderType = 1 });

            // The standard list drops T1, whose refund is still open, but keeps T2 with its
            // state-4 refund and T3 with none. The refund list (OnlineOrderType 1) shows only T1.
            Assert.Equal(new[] { "T2", "T3" }, standard.Rows.Cast<DataRow>().Select(r => (string)r["orderCode"]).OrderBy(c => c));
            Assert.Equal("T1", refunds.Rows.Cast<DataRow>().Single()["orderCode"]);
            // For the order with the open refund, the return state reads 1.
            Assert.Equal(1, controller.GetBillReturnState(refunded));
        }

        [Fact]
        public void ModifyPrint_ModifyIsDeliveryPrint_UpdateInvoice_MarkTheOrders()
        {
            int shopId = AddShop(1);
            int a = AddOrder(shopId, "T1", 1);
            int b = AddOrder(shopId, "T2", 1);
            OrderListController controller = new OrderListController();

            // Each call takes a different form of key: a comma-joined id string, a list of order
            // codes, and a list of id strings.
            controller.ModifyPrint(a + "," + b);
            controller.ModifyIsDeliveryPrint(new ArrayList { "T2" });
            controller.UpdateInvoice(new List<string> { a.ToString() });

            DataTable dt = null;
            // OnRefresh reloads the given ids into the ref table. Order a ends up printed and
            // invoiced, and order b printed and delivery-printed.
            controller.OnRefresh(a + "," + b, ref dt);
            DataRow ra = dt.Rows.Cast<DataRow>().Single(r => (int)r["id"] == a), rb = dt.Rows.Cast<DataRow>().Single(r => (int)r["id"] == b);
            Assert.Equal(new object[] { 1, 0, 1 }, new[] { ra["isPrint"], ra["isDeliveryPrint"], ra["isInvoice"] });
            Assert.Equal(new object[] { 1, 1, 0 }, new[] { rb["isPrint"], rb["isDeliveryPrint"], rb["isInvoice"] });
        }

        [Fact]
        public void SaveLogisticsNo_ANumberAgainstTheCouriersRule_StopsTheRest()
        {
            int shopId = AddShop(1);
            int a = AddOrder(shopId, "T1", 1), b = AddOrder(shopId, "T2", 1), c = AddOrder(shopId, "T3", 1);
            OrderListController controller = new OrderListController();
            // Ship company 1 requires exactly twelve digits.
            Assert.Equal(@"^\d{12}$", controller.GetLogisticsNoRule(1));
            Assert.Equal("顺丰速运", controller.GetShipCompany(1).GetString("name"));
            List<OrderSaveMessageDTO> list = new List<OrderSaveMessageDTO>
            {
                new OrderSaveMessageDTO { OrderId = a, OrderCode = "T1", ShipCompanyId = 1, LogisticsCompany = "顺丰速运", LogisticsNo = "100000000001" },
                new OrderSaveMessageDTO { OrderId = b, OrderCode = "T2", ShipCompanyId = 1, LogisticsCompany = "顺丰速运", LogisticsNo = "10000000002" },
                new OrderSaveMessageDTO { OrderId = c, OrderCode = "T3", ShipCompanyId = 1, LogisticsCompany = "顺丰速运", LogisticsNo = "100000000003" }
            };

            // The second number has eleven digits, so SaveLogisticsNo throws with that number in
            // its message. The first entry is already saved, and the third stays unsaved.
            ArgumentException ex = Assert.Throws<ArgumentException>(() => controller.SaveLogisticsNo(list));
            // SaveLastMailNo stores the number as the ship company's lastMailNo, which is read
            // back below.
            controller.SaveLastMailNo("100000000001", 1);

            Assert.Contains("10000000002", ex.Message);
            Assert.Equal("100000000001", Order(a).GetString("logisticsNo"));
            Assert.Equal(1, Order(a).GetInt("shipCompanyId"));
            Assert.Null(Order(b).GetString("logisticsNo"));
            Assert.Null(Order(c).GetString("logisticsNo"));
            Assert.Equal("100000000001", controller.GetShipCompany(1).GetString("lastMailNo"));
            // The id of the platform 1 mapping for ship company 2 resolves to the name EMS.
            Assert.Equal("EMS", controller.GetSysShipCompany(DbUtil.GetIntBySql("select id from sys_logisticsCompany where sysId=1 and shipCompanyId=2")));
        }

        [Fact]
        public void GridColumns_HiddenColumnIsSavedForTheGrid()
        {
            OrderListController controller = new OrderListController();
            int gridViewId = 0;
            // gridViewId is filled in through ref and must be positive, and shopName is expected
            // as the first column.
            DataTable columns = controller.GetGridViewColumns("gridOrders", "OrderListForm", ref gridViewId);
            Assert.True(gridViewId > 0);
            Assert.Equal("shopName", columns.Rows[0]["columnName"]);

            // No grid id is passed here. The change is expected in the grid just loaded on this
            // same controller, marking buyerNick unselected (isSelect 0).
            controller.OnSaveGridColumns("buyerNick", false);

            DataTable again = controller.GetGridViewColumns("gridOrders", "OrderListForm", ref gridViewId);
            Assert.Equal(0, again.Rows.Cast<DataRow>().Single(r => (string)r["columnName"] == "buyerNick")["isSelect"]);
        }

        [Fact]
        public void DelOrders_RemovesTheOrdersWithTheirProducts()
        {
            int shopId = AddShop(1);
            int a = AddOrder(shopId, "T1", 1);
            int b = AddOrder(shopId, "T2", 1);

            // Only a's id is passed, so b must survive while a's products are removed along with
            // it.
            new OrderListController().DelOrders(a.ToString());

            Assert.Null(Order(a));
            Assert.NotNull(Order(b));
            Assert.Equal(0, DbUtil.GetIntBySql("select count(*) from bill_orderProduct where bill_order_id={0}", a));
        }

        [Fact]
        public void GetExportExcelOrder_GivesTheOrdersOrTheirProducts()
        {
            int shopId = AddShop(1);
            int a = AddOrder(shopId, "T1", 1);
            OrderListController controller = new OrderListController();

            // The second argument picks the shape: 0 gives one row per order, 1 gives one row per
            // product, both with Chinese column titles.
            DataTable orders = controller.GetExportExcelOrder(a.ToString(), 0);
            DataTable products = controller.GetExportExcelOrder(a.ToString(), 1);

            Assert.Equal("T1", orders.Rows[0]["订单编号"]);
            Assert.Equal(new[] { "连衣裙", "腰带" }, products.Rows.Cast<DataRow>().Select(r => (string)r["商品名称"]));
        }

        [Fact]
        public void NewDownload_QueuesAnOrderDownloadTaskPerShop()
        {
            int shopId = AddShop(1);

            // One pending task (state 0) is expected for the DTO's shop and content type.
            new OrderListController().newDownload(new List<DownloadTaskDTO> { new DownloadTaskDTO { ShopId = shopId, ContentType = 2 } });

            Assert.Equal(1, DbUtil.GetIntBySql("select count(*) from sys_downloadTask where shopId={0} and contentType=2 and state=0", shopId));
        }

        [Fact]
        public void OnCheckOrderDetail_GivesTheOrdersPageAtItsPlatform()
        {
            int shopId = AddShop(2);
            AddOrder(shopId, "P9", 1);
            OrderListController controller = new OrderListController();
            DataRow row = Bind(controller, new OrderListDTO()).Rows[0];
            string url = null;
            int sysId = 0;

            controller.OnCheckOrderDetail(row, ref url);
            controller.OnChangeButtonState(row["shopId"], ref sysId);

            // For platform 2 the link is Server.BaseUrl plus a fixed path and the order code, and
            // the button state reports the shop's platform id.
            Assert.Equal(Server.BaseUrl + "paipai/store/orders/P9", url);
            Assert.Equal(2, sysId);
        }

        /// <summary>
        /// View stub that records the complaint number. It starts as "none", so a null result
        /// proves the callback actually ran.
        /// </summary>
        private class ListView : IOrderListView
        {
            public string ComplaintNo = "none";
            public void AfterOnLoad(DataTable dtShoplist, DataTable dtColunmlist, DataTable sortColumn) { }
            public void AfterBindingGrid(DataTable dt) { }
            public void AfterChangePageCount(int pageCount) { }
            public void AfterCheckOrderDetail(string url, int shopId) { }
            public void AfterChangeButtonState(int sysId) { }
            public void AfterRefresh(DataTable dt) { }
            public void AfterClickAleadyComplaint(string complaintNo) { ComplaintNo = complaintNo; }
        }

        [Fact]
        public void OnClickAleadyComplaint_GivesTheComplaintOfTheOrder()
        {
            Insert("bill_complain", "orderCode", "T1", "complainCode", "C100");
            ListView view = new ListView();
            OrderListPresenter presenter = new OrderListPresenter(view);

            presenter.OnClickAleadyComplaint("T1");
            Assert.Equal("C100", view.ComplaintNo);
            // An order code with no complaint row reports null.
            presenter.OnClickAleadyComplaint("T2");
            Assert.Null(view.ComplaintNo);
        }
    }
}
