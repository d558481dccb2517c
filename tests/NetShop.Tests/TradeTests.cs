/*
 * Checks how order states are refreshed from the platforms and how orders are counted and listed.
 * UpdateTrade reads a shop's orders from the test server through that shop's platform and maps
 * each platform status name to a local state number. TradePresenter counts orders per filter
 * entry, and ChooseOrderBillPresenter lists a shop's orders under a given condition. Orders come
 * from AddOrder with a shop, an order code and a starting state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NetShop.Client.Controller;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using NetShopEngine;
using Xunit;

namespace NetShop.Tests
{
    public class TradeTests : OrderTestBase
    {
        [Fact]
        public void UpdateTrade_SetsTheStatesTheShopsPlatformHolds_WithinTheDates()
        {
            int shopId = AddShop(1);
            int a = AddOrder(shopId, "T1", 2), b = AddOrder(shopId, "T2", 2);
            PlatformApi.Post("Taobao", "orders", new { id = "T1", sellerId = "seller1", status = "TRADE_FINISHED", modified = "2024-05-10 08:00:00" });
            PlatformApi.Post("Taobao", "orders", new { id = "T2", sellerId = "seller1", status = "TRADE_CLOSED", modified = "2024-06-10 08:00:00" });

            // Only T1's modified time falls inside the queried range. T1 therefore moves to state
            // 3 from TRADE_FINISHED, while T2, modified after the range, keeps state 2 even though
            // the platform marks it closed.
            NetShop.Common.ExcResult result = Run(new UpdateTradeController(), "UpdateTrade", shopId, new DateTime(2024, 5, 1), new DateTime(2024, 5, 31));

            Assert.True(result.ExcSuc);
            Assert.Equal(3, Order(a).GetInt("state"));
            Assert.Equal(2, Order(b).GetInt("state"));
            // Finishing the order also updates its product rows: two of T1's products end with
            // productState 3.
            Assert.Equal(2, new OrderBatchPostPrdController().GetOrderProduct("T1").Rows.Cast<DataRow>().Count(r => (int)r["productState"] == 3));
        }

        [Fact]
        public void UpdateTrade_TakesTheStatusChangedOnThePlatform_OfADownloadedOrder()
        {
            int shopId = AddShop(1);
            PlatformApi.Post("Taobao", "orders", new { id = "T1", sellerId = "seller1", status = "WAIT_SELLER_SEND_GOODS" });
            // The order is downloaded first so that its local row comes from the platform, and the
            // platform status is then changed; the refresh must pick up the new status.
            int orderId = new NetShop.OperateUtil.OrderDownload().Download(new DataUtil.Entity("sys_shop").FindByKey(shopId), "T1");
            PlatformApi.Put("Taobao", "orders", "T1", new { status = "WAIT_BUYER_CONFIRM_GOODS" });

            NetShop.Common.ExcResult result = Run(new UpdateTradeController(), "UpdateTrade", shopId, DateTime.Today, DateTime.Today.AddDays(1));

            Assert.True(result.ExcSuc);
            // WAIT_BUYER_CONFIRM_GOODS maps to state 2.
            Assert.Equal(2, Order(orderId).GetInt("state"));
        }

        [Fact]
        public void UpdateTrade_AmazonAndPaipai_ReadTheirOwnStatusNames()
        {
            int amazon = AddShop(5, "A1"), paipai = AddShop(2, "P1");
            int a = AddOrder(amazon, "A-1", 1), p = AddOrder(paipai, "P-1", 0);
            PlatformApi.Post("Amazon", "orders", new { id = "A-1", sellerId = "A1", status = "Shipped", modified = "2024-05-10 08:00:00" });
            PlatformApi.Post("Paipai", "orders", new { id = "P-1", sellerId = "P1", status = "DS_DEAL_CANCELLED", modified = "2024-05-10 08:00:00" });
            UpdateTradeController controller = new UpdateTradeController();

            // UpdateTradeState is called directly, without the job wrapper, once per shop. Each
            // shop's platform (sysId 5 and 2) decides which status names are read.
            controller.UpdateTradeState(amazon, new DateTime(2024, 5, 1), new DateTime(2024, 5, 31));
            controller.UpdateTradeState(paipai, new DateTime(2024, 5, 1), new DateTime(2024, 5, 31));

            // Amazon's Shipped gives state 2, and Paipai's DS_DEAL_CANCELLED gives state 4.
            Assert.Equal(2, Order(a).GetInt("state"));
            Assert.Equal(4, Order(p).GetInt("state"));
        }

        /// <summary>
        /// Keeps the counts the presenter hands back, keyed by the same TradeDTO objects the test
        /// passed in.
        /// </summary>
        private class TradeView : ITradeView
        {
            public Dictionary<TradeDTO, int> Counts;
            public void AfterInitializeCount(Dictionary<TradeDTO, int> list) { Counts = list; }
        }

        [Fact]
        public void OnInitializeCount_CountsTheOrdersOfEachEntry()
        {
            int shopId = AddShop(1), other = AddShop(2, "s2");
            AddOrder(shopId, "T1", 1);
            AddOrder(shopId, "T2", 2);
            AddOrder(other, "P1", 1);
            // State -1 takes every state. The three entries therefore count all three orders, the
            // two state-1 orders of both shops, and the one state-1 order of the first shop.
            TradeDTO all = new TradeDTO { State = -1 }, waiting = new TradeDTO { State = 1 }, shopWaiting = new TradeDTO { ShopId = shopId, State = 1 };
            TradeView view = new TradeView();

            new TradePresenter(view).OnInitializeCount(new List<TradeDTO> { all, waiting, shopWaiting });

            Assert.Equal(new[] { 3, 2, 1 }, new[] { view.Counts[all], view.Counts[waiting], view.Counts[shopWaiting] });
        }

        private class ChooseView : IChooseOrderBillView
        {
            public DataTable Shops, Orders;
            public void AfterOnLoad(DataTable listShop, Exception ex) { Shops = listShop; }
            public void AfterBindingGrid(DataTable dt, Exception ex) { Orders = dt; }
        }

        [Fact]
        public void ChooseOrderBill_ListsTheOrdersWithoutAPrintedBill()
        {
            int shopId = AddShop(1);
            int a = AddOrder(shopId, "T1", 1);
            AddOrder(shopId, "T2", 1);
            // Marking T1 as printed leaves T2 as the only order that passes the isPrint=0
            // condition.
            new OrderListController().ModifyPrint(a.ToString());
            ChooseView view = new ChooseView();
            ChooseOrderBillPresenter presenter = new ChooseOrderBillPresenter(view);

            presenter.Onload();
            presenter.OnBindingGrid(new OrderListDTO { ShopId = shopId }, "o.isPrint=0");

            // Onload fills the shop list, which holds only the one shop added here.
            Assert.Equal(1, view.Shops.Rows.Count);
            Assert.Equal("T2", view.Orders.Rows.Cast<DataRow>().Single()["orderCode"]);
        }
    }
}
