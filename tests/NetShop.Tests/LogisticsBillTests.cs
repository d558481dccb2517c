/*
 * Drives the logistics bill presenters and controllers against the database through stub views
 * that only record what the presenters hand back. Each test builds a shop and orders with the base
 * class helpers and calls a presenter or controller. It then reads the fields a view callback
 * filled, or queries bill_logistics directly. Those fields are the only place results land, so an
 * assertion has to follow the call that sets them. The tests cover adding bills and the messages
 * for invalid ones, the print screen's result codes, editing, refreshing and deleting bills, order
 * goods with short titles, and template lookup by name.
 */
using System;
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
    public class LogisticsBillTests : OrderTestBase
    {
        /// <summary>
        /// Keeps the AfterOnLoad dataset and adds one entry per AfterAddNewBill call, "ok" on
        /// success and otherwise the error message, so Results lists outcomes in call order.
        /// </summary>
        private class AddView : ILogisiticsBillAddView
        {
            public DataSet Lists;
            public List<string> Results = new List<string>();

            public void AfterOnLoad(DataSet ds, Exception ex) { Lists = ds; }
            public void AfterAddNewBill(bool addbill, string addbillErrorMsg) { Results.Add(addbill ? "ok" : addbillErrorMsg); }
        }

        /// <summary>
        /// Keeps only the latest table, count, entity and exception; every callback overwrites Ex,
        /// so a later call can replace an earlier error with null.
        /// </summary>
        private class ListView : ILogisiticsBillListView
        {
            public DataTable Rows;
            public int Count;
            public Entity Refreshed;
            public Exception Ex;

            public void AfterOnLoad(DataTable shopListDt, DataTable sortDt, DataTable gridViewColumnDt, Exception ex) { Ex = ex; }
            public void AfterDeleteBills(Exception ex) { Ex = ex; }
            public void AfterBindingGrid(DataTable dt, Exception ex) { Rows = dt; Ex = ex; }
            public void AfterRefresh(Entity ec, Exception ex) { Refreshed = ec; Ex = ex; }
            public void AfterChangePage(DataTable dt, Exception ex) { Rows = dt; Ex = ex; }
            public void AfterChangePageCount(int count, Exception ex) { Count = count; Ex = ex; }
        }

        /// <summary>
        /// Implements both the detail and the query view, so one instance can serve
        /// LogisiticsBillQueryPresenter and LogisiticsBillDetailPresenter in the same test.
        /// </summary>
        private class DetailView : ILogisiticsBillDetailView, ILogisiticsBillQueryView
        {
            public DataSet Lists;
            public DataSet Detail;
            public Exception Ex;

            public void AfterOnLoad(DataSet ds, Exception ex) { Lists = ds; }
            public void BindDetail(int billId, DataSet ds, Exception ex) { Detail = ds; }
            public void AfterEditLogisticsBill(Exception ex) { Ex = ex; }
        }

        /// <summary>
        /// Only AfterAddNewLogisticsBill and AfterBindData keep their arguments; BillId holds
        /// either a bill id or, with Type 0, a message.
        /// </summary>
        private class PrintView : ILogisticsBillAdvancedPrintView
        {
            public string BillId;
            public int Type;
            public Entity Bill;

            public void AfterGetLogisticsTemplate(DataSet ds, Exception ex) { }
            public void AfterAddNewLogisticsBill(string billId, int type) { BillId = billId; Type = type; }
            public void AfterEditLogisticsDetail(Exception ex) { }
            public void AfterBindData(Entity et, Exception ex) { Bill = et; }
            public void AfterLoadTmp(List<NetShopClientDTO.LogisticsTemplateDTO> lgstTmpDTOList, Exception ex) { }
            public void AfterGetDeliveryAddress(DataTable dt, Exception ex) { }
        }

        [Fact]
        public void AddNewLogisticsBill_ForAnOrder_TakesItsReceiver_AndTheQueryFindsIt()
        {
            int shopId = AddShop(1);
            int orderId = AddOrder(shopId, "T1", 1);
            AddOrder(shopId, "T2", 1);
            AddView addView = new AddView();
            LogisiticsBillAddPresenter add = new LogisiticsBillAddPresenter(addView);
            add.OnLoad();
            Assert.Equal(4, addView.Lists.Tables[1].Rows.Count);

            // The DTO carries no receiver, so the query below finding the bill by ReceiverName 张三
            // shows the receiver is taken from order T1.
            add.AddNewLogisticsBill(new NetShopClientDTO.LogisiticsBillDetailDTO { OrderId = orderId, ShipCompanyId = 1, LogisticsCompany = "顺丰速运" });

            Assert.Equal(new[] { "ok" }, addView.Results);
            ListView listView = new ListView();
            LogisiticsBillListPresenter list = new LogisiticsBillListPresenter(listView);
            // The filters combine order code, receiver, ship company and IsPrint 0, and exactly
            // one row must match: the new, unprinted bill for T1.
            list.OnAdvancedQuery(new NetShopClientDTO.LogisiticsBillListDTO { OrderCode = "T1", ReceiverName = "张三", ShipCompanyId = 1, IsPrint = 0 });
            DataRow bill = listView.Rows.Rows.Cast<DataRow>().Single();
            Assert.Equal("店seller1", bill["shopName"]);
            Assert.Equal("浙江省 杭州市", bill["receiverDistrict"]);
            Assert.Equal("顺丰速运", bill["logisticsCompany"]);
            // Count is 1, matching the single bill that exists.
            list.OnChangePageCount();
            Assert.Equal(1, listView.Count);
        }

        [Fact]
        public void AnOrderGetsOneBill_ABillNeedsAShopAndAReceiver_AndThePrintScreenGetsTheOrdersBill()
        {
            int shopId = AddShop(1);
            int orderId = AddOrder(shopId, "T1", 1);
            AddView addView = new AddView();
            LogisiticsBillAddPresenter add = new LogisiticsBillAddPresenter(addView);
            // Traced against the expected Results: the first call succeeds, the second repeats
            // order T1 and gets the duplicate message, the third has a receiver but no order or
            // shop and gets the shop message, the fourth has a shop but no receiver, and the fifth
            // succeeds without any order.
            add.AddNewLogisticsBill(new NetShopClientDTO.LogisiticsBillDetailDTO { OrderId = orderId });
            add.AddNewLogisticsBill(new NetShopClientDTO.LogisiticsBillDetailDTO { OrderId = orderId });
            add.AddNewLogisticsBill(new NetShopClientDTO.LogisiticsBillDetailDTO { ReceiverName = "李四" });
            add.AddNewLogisticsBill(new NetShopClientDTO.LogisiticsBillDetailDTO { ShopId = shopId });
            add.AddNewLogisticsBill(new NetShopClientDTO.LogisiticsBillDetailDTO { ShopId = shopId, ReceiverName = "李四" });
            Assert.Equal(new[] { "ok", "订单T1已有快递单", "请选择店铺", "请填写收货人", "ok" }, addView.Results);

            PrintView view = new PrintView();
            LogisiticsBillAdvancedPrintPresenter print = new LogisiticsBillAdvancedPrintPresenter(view);
            // T1 already has a bill, so the print screen gets Type 2 and the existing bill's id,
            // which OnBindData then loads to check its bill_order_id.
            print.OnAddNewLogisticsBill(new NetShopClientDTO.LogisiticsBillDetailDTO { OrderId = orderId });
            Assert.Equal(2, view.Type);
            print.OnBindData(int.Parse(view.BillId));
            Assert.Equal(orderId, view.Bill.GetInt("bill_order_id"));
            int other = AddOrder(shopId, "T2", 1);
            // An order without a bill gets Type 1, and an unknown order id gets Type 0 with the
            // message in BillId.
            print.OnAddNewLogisticsBill(new NetShopClientDTO.LogisiticsBillDetailDTO { OrderId = other });
            Assert.Equal(1, view.Type);
            print.OnAddNewLogisticsBill(new NetShopClientDTO.LogisiticsBillDetailDTO { OrderId = 999 });
            Assert.Equal(0, view.Type);
            Assert.Equal("订单不存在", view.BillId);
            // Three rows: T1's bill, the bill without an order and T2's bill from the print
            // screen; the Type 2 call added none.
            Assert.Equal(3, DbUtil.GetIntBySql("select count(*) from bill_logistics"));
        }

        [Fact]
        public void ThePrintScreensSaveTheWaybill_TheListShowsTheBillAgainAndDeletesIt_AndTheDetailHasTheOrdersGoods()
        {
            int shopId = AddShop(1);
            int orderId = AddOrder(shopId, "T1", 1);
            PrintView printView = new PrintView();
            new LogisiticsBillAdvancedPrintPresenter(printView).OnAddNewLogisticsBill(new NetShopClientDTO.LogisiticsBillDetailDTO { OrderId = orderId });
            int billId = int.Parse(printView.BillId);
            LogisiticsBillPrintController print = new LogisiticsBillPrintController();
            Entity bill = null;
            Exception ex = null;
            // OnBindData fills the entity by ref, and its receiverName is reused so the edit keeps
            // the bill's receiver.
            print.OnBindData(billId, ref bill, ref ex);
            LogisiticsBillDetailDTO dto = new LogisiticsBillDetailDTO { Id = billId, ShopId = shopId, OrderId = orderId, OrderCode = "T1", ReceiverName = bill.GetString("receiverName"), LogisticsNo = "SF1", IsPrint = true };
            print.OnEditLogisticsDetail(dto, ref ex);
            Assert.Null(ex);

            ListView listView = new ListView();
            LogisiticsBillListPresenter list = new LogisiticsBillListPresenter(listView);
            // OnRefresh reads the saved bill back; the true IsPrint flag is stored as 1.
            list.OnRefresh(billId);
            Assert.Equal("SF1", listView.Refreshed.GetString("logisticsNo"));
            Assert.Equal(1, listView.Refreshed.GetInt("isPrint"));
            DataSet detail = null;
            // BindData returns a "bill" table and a "goods" table; the goods are the order's two
            // products in order.
            new DeleverBillPrintController().BindData(billId, ref detail, ref ex);
            Assert.Equal(new[] { "连衣裙", "腰带" }, detail.Tables["goods"].Rows.Cast<DataRow>().Select(r => (string)r["productName"]));
            Assert.Equal(1, detail.Tables["bill"].Rows[0]["sysId"]);

            // Bill ids are passed as strings; binding with an empty query DTO then finds no rows,
            // so the delete removed the only bill.
            list.OnDeleteBills(new[] { billId.ToString() });
            list.OnBindingGrid(new NetShopClientDTO.LogisiticsBillListDTO());
            Assert.Equal(0, listView.Rows.Rows.Count);
        }

        [Fact]
        public void TheDetailShowsTheBillWithItsGoods_AndSavesItChanged_TheGoodsListHasTheShortTitles()
        {
            int shopId = AddShop(1);
            int orderId = AddOrder(shopId, "T1", 1);
            new LogisiticsBillAddPresenter(new AddView()).AddNewLogisticsBill(new NetShopClientDTO.LogisiticsBillDetailDTO { OrderId = orderId });
            // Selecting without a where clause works because exactly one bill exists at this
            // point.
            int billId = DbUtil.GetIntBySql("select id from bill_logistics");
            DetailView view = new DetailView();
            // The query presenter's Onload lists the shops in its first table under "name".
            new LogisiticsBillQueryPresenter(view).Onload();
            Assert.Equal(new[] { "店seller1" }, view.Lists.Tables[0].Rows.Cast<DataRow>().Select(r => r["name"]));
            LogisiticsBillDetailPresenter detail = new LogisiticsBillDetailPresenter(view);

            detail.BindDetail(billId, "T1");
            Assert.Equal(2, view.Detail.Tables["goods"].Rows.Count);
            // Changing the receiver, then binding again, shows the edit was persisted.
            detail.EditLogisticsBill(new NetShopClientDTO.LogisiticsBillDetailDTO { Id = billId, ShopId = shopId, OrderId = orderId, OrderCode = "T1", ReceiverName = "张三丰", LogisticsNo = "EMS1" });
            Assert.Null(view.Ex);
            detail.BindDetail(billId, "T1");
            Assert.Equal("张三丰", view.Detail.Tables["bill"].Rows[0]["receiverName"]);

            // The short title is saved per product name and shop. With argument 1, the goods list
            // pairs each product with its title, empty for 连衣裙; with 2 it comes back empty.
            new OrderDetailController().SaveShortTitle(new LoginsiticsBillProDTO { ProductName = "腰带", ShortTitle = "带" }, shopId);
            List<LoginsiticsBillProDTO> goods = null;
            new DeleverBillPrintController().BindOrderGoodsList("T1", ref goods, 1);
            Assert.Equal(new[] { "连衣裙:", "腰带:带" }, goods.Select(g => g.ProductName + ":" + g.ShortTitle));
            new DeleverBillPrintController().BindOrderGoodsList("T1", ref goods, 2);
            Assert.Empty(goods);
        }

        [Fact]
        public void OnGetLogisticsTemplate_GivesTheUsersTemplateOfThatName_BeforeTheSystemOne_WithItsFields()
        {
            DataSet ds = null;
            Exception ex = null;
            LogisiticsBillPrintController print = new LogisiticsBillPrintController();
            print.OnGetLogisticsTemplate("EMS", ref ds, ref ex);
            // Before a user template exists, "EMS" resolves to a template flagged isBase 1.
            Assert.Equal(1, ds.Tables["template"].Rows[0]["isBase"]);

            AddLgstTmpDTO add = new AddLgstTmpDTO();
            add.LogisticsTemplateDTO.Name = "EMS";
            add.LogisticsTemplateDTO.ShipCompanyId = 2;
            // OnCommit returns the DTO with LogisticsId filled in, which is compared with the
            // first template row below.
            int id = new AddLgstTmpController().OnCommit(add, out ex).LogisticsTemplateDTO.LogisticsId;
            print.OnGetLogisticsTemplate("EMS", ref ds, ref ex);

            // Once a user template shares the name, the user's template comes first, and its items
            // table has 17 fields that map display names such as 收件人姓名 to column names.
            Assert.Equal(id, ds.Tables["template"].Rows[0]["id"]);
            Assert.Equal(17, ds.Tables["items"].Rows.Count);
            Assert.Equal("receiverName", ds.Tables["items"].Rows.Cast<DataRow>().Single(r => (string)r["name"] == "收件人姓名")["fieldName"]);
        }
    }
}
