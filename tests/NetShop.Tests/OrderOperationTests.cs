/*
 * Drives the order operation screens through their controllers and presenters: remark, batch
 * remark, rating, delivery, price change, closing products and extending the receipt deadline.
 * Small view stubs keep whatever the presenter hands back. Each test creates orders in a chosen
 * state, runs one operation, then checks the order row, related rows and the number of queued
 * upload tasks of that operation's kind read by UploadTasks. Several tests also check that an
 * operation refused for the order's state leaves the data as it was.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using Xunit;

namespace NetShop.Tests
{
    public class OrderOperationTests : OrderTestBase
    {
        /// <summary>
        /// Builds rows that hold only an id column, which is all the batch DTOs in these tests
        /// receive as their Orders.
        /// </summary>
        private static List<DataRow> Rows(params int[] orderIds)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("id", typeof(int));
            foreach (int id in orderIds) dt.Rows.Add(id);
            return dt.Rows.Cast<DataRow>().ToList();
        }

        [Fact]
        public void Remark_SavedOnOneWithUpload_AndABatchRemarkOnBoth()
        {
            int shopId = AddShop(1);
            int a = AddOrder(shopId, "T1", 1), b = AddOrder(shopId, "T2", 1);
            OrderRemarkController controller = new OrderRemarkController();
            OrderRemarkDTO loaded = null;
            DataTable products = null;
            // OnLoad fills both ref arguments: the order's DTO, carrying its code, and its product
            // table, which has two rows here.
            controller.OnLoad(new OrderRemarkDTO { OrderId = a }, ref loaded, ref products);
            Assert.Equal("T1", loaded.OrderCode);
            Assert.Equal(2, products.Rows.Count);
            Exception ex = null;
            bool enableSave = false;

            loaded.Remark = "发顺丰";
            // With the last flag true, a saved remark leaves ex null, sets enableSave true and
            // queues one order_remark upload task.
            controller.OnCommmit(loaded, true, ref ex, ref enableSave);
            Assert.Null(ex);
            Assert.True(enableSave);
            Assert.Equal("发顺丰", Order(a).GetString("orderRemark"));
            Assert.Equal(1, UploadTasks("order_remark"));

            // The batch runs through Run with its flag true. Both orders take the remark, and two
            // more tasks bring the count from 1 to 3.
            NetShop.Common.ExcResult batch = Run(new OrderBatchRemarkController(), "OnCommit", new OrderBatchRemarkDTO { Orders = Rows(a, b), Remark = "加急" }, true);
            Assert.True(batch.ExcSuc);
            Assert.Equal(2, ((List<int>)batch.ResultList.Last()).Count);
            Assert.Equal("加急", Order(a).GetString("orderRemark"));
            Assert.Equal("加急", Order(b).GetString("orderRemark"));
            Assert.Equal(3, UploadTasks("order_remark"));
        }

        [Fact]
        public void Remark_Empty_IsNotSaved()
        {
            int a = AddOrder(AddShop(1), "T1", 1);
            Exception ex = null;
            bool enableSave = true;

            // A remark of only spaces is not saved: no exception is raised, enableSave is turned
            // false and no upload task is queued.
            new OrderRemarkController().OnCommmit(new OrderRemarkDTO { OrderId = a, Remark = "  " }, true, ref ex, ref enableSave);

            Assert.Null(ex);
            Assert.False(enableSave);
            Assert.Null(Order(a).GetString("orderRemark"));
            Assert.Equal(0, UploadTasks("order_remark"));
            // A blank batch remark fails every order. The exception message counts the failures,
            // and the first result holds the failed row itself.
            NetShop.Common.ExcResult batch = Run(new OrderBatchRemarkController(), "OnCommit", new OrderBatchRemarkDTO { Orders = Rows(a), Remark = "" }, false);
            Assert.Equal("共有1个订单没有保存成功", batch.Ex.Message);
            Assert.Equal(a, ((DataRow)batch.ResultList[0])["id"]);
        }

        private class AppraiseView : IAppraiseView
        {
            /// <summary>
            /// View stub keeping the products shown and the outcome of the commit.
            /// </summary>
            public IList<Entity> Products;
            public Exception Ex;
            public bool Suc;
            public void DisplayAppraiseProduct(IList<Entity> result) { Products = result; }
            public void AfterCommit(Exception ex, bool suc) { Ex = ex; Suc = suc; }
        }

        [Fact]
        public void Appraise_OneOrder_RatesEachProductAndQueuesTheUpload()
        {
            int a = AddOrder(AddShop(1), "T1", 3);
            AppraiseView view = new AppraiseView();
            AppraisePresenter presenter = new AppraisePresenter(view);
            AppraiseDTO dto = new AppraiseDTO { OrderId = a, AppraiseLevel = "good", Content = "好买家" };

            // The commit rates every product of the order with the DTO's level. The display call
            // then hands those products to the view so their level can be checked.
            presenter.OnCommit(dto, true);
            presenter.OnDisplayAppraiseProduct(dto);

            Assert.Null(view.Ex);
            Assert.True(view.Suc);
            Assert.All(view.Products, p => Assert.Equal("good", p.GetString("appraiseLevel")));
            // GetAppraiseDate reports true once the order is rated, and one order_appraise task is
            // queued.
            Assert.True(new OrderListController().GetAppraiseDate(a.ToString()));
            Assert.Equal(1, UploadTasks("order_appraise"));
        }

        [Fact]
        public void OrderBatchAppraise_RatesEveryOrder_AndAppraiseDetailShowsTheRating()
        {
            int shopId = AddShop(1);
            int a = AddOrder(shopId, "T1", 3), b = AddOrder(shopId, "T2", 3);
            OrderBatchAppraiseController controller = new OrderBatchAppraiseController();
            DataTable levels, reasons;
            controller.OnLoad(1, out levels, out reasons);
            // OnLoad(1, ...) lists the three rating levels in this order.
            Assert.Equal(new[] { "好评", "中评", "差评" }, levels.Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            OrderBatchAppraiseDTO dto = new OrderBatchAppraiseDTO { Orders = Rows(a, b), AppraiseLevel = "bad", BadReason = "2", Content = "拍下不付款" };

            NetShop.Common.ExcResult result = Run(controller, "OnCommit", dto, true);

            Assert.True(result.ExcSuc);
            Assert.Equal(2, ((List<int>)result.ResultList.Last()).Count);
            // Two orders with two products each give 2 × 2 = 4 'bad' appraisal rows.
            Assert.Equal(4, DbUtil.GetIntBySql("select count(*) from bill_appraise where appraiseLevel='bad'"));
            int productId = DbUtil.GetIntBySql("select id from bill_orderProduct where bill_order_id={0} order by id", b);
            AppraiseDetailDTO detail = null;
            Exception ex = null;
            // The first product of order b carries the batch content, and the detail loads its
            // product name along with that text.
            new AppraiseDetailController().OnLoadAppraiseProduct(new AppraiseDetailDTO { OrderProductId = productId }, ref detail, ref ex);
            Assert.Null(ex);
            Assert.Equal("连衣裙", detail.ProductName);
            Assert.Equal("拍下不付款", detail.Content);
        }

        [Fact]
        public void SaveDelivery_TwoOrdersWithOneSetting_AreSentAndMarked()
        {
            int shopId = AddShop(1);
            int a = AddOrder(shopId, "T1", 1), b = AddOrder(shopId, "T2", 1);
            // The logistics numbers are saved first; SaveDelivery below then ships by order code
            // with ship company 1.
            new OrderListController().SaveLogisticsNo(new List<OrderSaveMessageDTO>
            {
                new OrderSaveMessageDTO { OrderId = a, ShipCompanyId = 1, LogisticsCompany = "顺丰速运", LogisticsNo = "100000000001" },
                new OrderSaveMessageDTO { OrderId = b, ShipCompanyId = 1, LogisticsCompany = "顺丰速运", LogisticsNo = "100000000002" }
            });
            OrderBatchPostPrdController controller = new OrderBatchPostPrdController();
            string orderIds = null;

            // Seller messages pair with the codes by position, so T1 gets 谢谢 and T2 none. orderIds
            // comes back as the matching ids joined by commas, in the same order.
            bool saved = controller.SaveDelivery(new List<string> { "T1", "T2" }, new List<string> { "谢谢", null },
                new BatchLogisticsUclDTO { ShipCompanyId = 1, LogisticsCompany = "顺丰速运", LogisticsType = 3, IsUpload = true }, ref orderIds);

            Assert.True(saved);
            Assert.Equal(a + "," + b, orderIds);
            Assert.All(new[] { a, b }, id => Assert.Equal(2, Order(id).GetInt("state")));
            Assert.Equal("谢谢", Order(a).GetString("sellerMessage"));
            // Both products of T2 move to product state 2, like the orders themselves.
            Assert.Equal(2, controller.GetOrderProduct("T2").Rows.Cast<DataRow>().Count(r => (int)r["productState"] == 2));
            // The relation row found by 2 and the code carries the logistics number and points to
            // a send-goods operation that holds the company.
            Entity mark = controller.GetOrderRel(2, "T2");
            Assert.Equal("100000000002", mark.GetString("logisticsNo"));
            Assert.Equal("顺丰速运", controller.GetBillSendGoodsOperation(mark.GetInt("bill_sendGoodsOperation_id")).GetString("logisticsCompany"));
            // One order_delivery task is queued per order.
            Assert.Equal(2, UploadTasks("order_delivery"));
        }

        private class DeliveryView : IDeliveryProductView
        {
            public DeliveryProductDTO Loaded;
            public int Uploads;
            /// <summary>
            /// Ex starts non-null, so a null after commit proves AfterCommit ran without an error.
            /// </summary>
            public Exception Ex = new Exception("not committed");
            public void AfterLoad(DeliveryProductDTO dto, DataTable dtProduct, DataTable dtArriveTime, DataTable dtCompany, DataTable dtLogisticsType) { Loaded = dto; }
            public void UploadData(DeliveryProductDTO dto, string sectionGroup, string section, string key) { Uploads++; }
            public void AfterCommit(Exception ex) { Ex = ex; }
        }

        [Fact]
        public void DeliveryProduct_SendsTheOrderFromTheShopsAddress()
        {
            int shopId = AddShop(1);
            int a = AddOrder(shopId, "T1", 1);
            // OnLoad is expected to pick the shop's default address, whose text starts with the
            // contact and the city.
            int addressId = Insert("sys_deliveryAddress", "shopId", shopId, "contact", "李四", "city", "杭州市", "isDefault", 1);
            DeliveryView view = new DeliveryView();
            DeliveryProductPresenter presenter = new DeliveryProductPresenter(view);

            presenter.OnLoad(new DeliveryProductDTO { OrderId = a });
            Assert.Equal(addressId, view.Loaded.DeliveryAddressId);
            Assert.StartsWith("李四 杭州市", view.Loaded.DeliveryAddress);
            view.Loaded.ShipCompanyId = 2;
            view.Loaded.LogisticsCompany = "EMS";
            view.Loaded.LogisticsNo = "EA123456789CN";
            view.Loaded.IsUpload = true;
            // Committing with IsUpload true calls UploadData once and moves the order to state 2.
            presenter.OnCommmit(view.Loaded);

            Assert.Null(view.Ex);
            Assert.Equal(1, view.Uploads);
            Entity order = Order(a);
            Assert.Equal(2, order.GetInt("state"));
            Assert.Equal("EA123456789CN", order.GetString("logisticsNo"));
            Assert.Equal(addressId, order.GetInt("deliveryAddressId"));
            // The receipt deadline is the consign time plus 10 days.
            Assert.Equal(order.GetDateTime("consignTime").AddDays(10), order.GetDateTime("receiveEndTime"));
            Assert.Equal(1, UploadTasks("order_delivery"));
        }

        [Fact]
        public void Delivery_AnOrderAlreadySent_IsRefused_AndTheBatchIsLeftAsItWas()
        {
            int shopId = AddShop(1);
            int sent = AddOrder(shopId, "T1", 2), waiting = AddOrder(shopId, "T2", 1);
            DeliveryView view = new DeliveryView();

            // Order T1 is already in state 2, so this commit reports an error naming it and
            // uploads nothing.
            new DeliveryProductPresenter(view).OnCommmit(new DeliveryProductDTO { OrderId = sent, LogisticsNo = "1", IsUpload = true });
            string orderIds = null;
            // T2 comes first and is still waiting, yet after T1 makes the batch throw, T2 stays in
            // state 1 and no relation or upload rows exist. The batch is therefore expected to be
            // all-or-nothing.
            Assert.Throws<InvalidOperationException>(() => new OrderBatchPostPrdController().SaveDelivery(new List<string> { "T2", "T1" }, null,
                new BatchLogisticsUclDTO { ShipCompanyId = 1, LogisticsCompany = "顺丰速运", IsUpload = true }, ref orderIds));

            Assert.Contains("T1", view.Ex.Message);
            Assert.Equal(0, view.Uploads);
            Assert.Equal(1, Order(waiting).GetInt("state"));
            Assert.Equal(0, DbUtil.GetIntBySql("select count(*) from bill_sendGoodsRelOrder"));
            Assert.Equal(0, UploadTasks("order_delivery"));
        }

        [Fact]
        public void SaveDelivery_EachWithItsWaybill_QueuesTheUploads_ButAnAmazonShopsAreLeftForTheUploadScreen()
        {
            int shopId = AddShop(1);
            int a = AddOrder(shopId, "T1", 1), b = AddOrder(shopId, "T2", 1);
            OrderBatchPostPrdController controller = new OrderBatchPostPrdController();
            Dictionary<int, NetShop.OperateUtil.UploadStateEnum> begin;

            // With platform id 1, nothing is returned to the caller and begin maps one
            // sys_uploadTaskDetail id to WaitUpload; that detail row points at order a.
            List<WaitUploadDataDTO> left = controller.SaveDelivery(new List<OrderSaveMessageDTO>
                { new OrderSaveMessageDTO { OrderId = a, ShipCompanyId = 1, LogisticsCompany = "顺丰速运", LogisticsNo = "100000000001" } }, "店", 1, out begin);
            // With platform id 5 the number is still saved, but no task is queued. The waiting
            // data comes back instead, for order b with content type 2.
            List<WaitUploadDataDTO> amazon = controller.SaveDelivery(new List<OrderSaveMessageDTO>
                { new OrderSaveMessageDTO { OrderId = b, ShipCompanyId = 1, LogisticsCompany = "顺丰速运", LogisticsNo = "100000000002" } }, "店", 5, out Dictionary<int, NetShop.OperateUtil.UploadStateEnum> none);

            Assert.Empty(left);
            Assert.Equal(NetShop.OperateUtil.UploadStateEnum.WaitUpload, begin.Single().Value);
            Assert.Equal(a, DbUtil.GetIntBySql("select uploadEntityId from sys_uploadTaskDetail where id={0}", begin.Single().Key));
            Assert.Empty(none);
            Assert.Equal(b, amazon.Single().UploadEntityId);
            Assert.Equal(2, amazon.Single().ContentType);
            Assert.Equal("100000000002", Order(b).GetString("logisticsNo"));
            // Only the platform 1 call adds an order_delivery task.
            Assert.Equal(1, UploadTasks("order_delivery"));
        }

        private class PriceView : IEditOrderPriceView
        {
            public EditOrderPriceDTO Dto;
            public DataTable Products;
            public Exception Ex;
            public bool Ok;
            public void AfterLoad(EditOrderPriceDTO dto, DataTable dt) { Dto = dto; Products = dt; }
            public void AfterCommit(Exception ex, bool suc) { Ex = ex; Ok = suc; }
        }

        [Fact]
        public void EditOrderPrice_AdjustsAProductAndThePostage()
        {
            int a = AddOrder(AddShop(1), "T1", 0);
            PriceView view = new PriceView();
            EditOrderPricePresenter presenter = new EditOrderPricePresenter(view);
            presenter.OnLoad(new EditOrderPriceDTO { OrderId = a });
            // The loaded payment of the new order is 90.
            Assert.Equal(90m, view.Dto.Payment);

            view.Products.Rows[0]["curAdjustFee"] = -15m;
            view.Dto.PostFee = 0;
            // Setting -15 on the first product and postage to 0 must bring the payment to 65 and
            // that product's total to 45, and queue one order_price task.
            presenter.OnCommmit(view.Dto, view.Products, true);

            Assert.Null(view.Ex);
            Assert.True(view.Ok);
            Assert.Equal(65m, Order(a).GetDecimal("payment"));
            Assert.Equal(45m, DbUtil.GetIntBySql("select curTotalPrice from bill_orderProduct where bill_order_id={0} order by id", a));
            Assert.Equal(1, UploadTasks("order_price"));
        }

        private class CloseView : ICloseOrderProductView
        {
            public CloseOrderProductDTO Dto;
            public DataTable Open;
            public Exception Ex;
            public bool Suc;
            /// <summary>
            /// Keeps the table of products still open, whose ids are what the commit closes.
            /// </summary>
            public void AfterLoad(CloseOrderProductDTO dto, DataTable orderTraderProduct, DataTable orderProduct, DataTable dtReason, Exception ex) { Dto = dto; Open = orderTraderProduct; }
            public void AfterCommit(Exception ex, bool suc) { Ex = ex; Suc = suc; }
        }

        [Fact]
        public void CloseOrderProduct_OneProductThenTheRest_ClosesTheOrder_ButNotAPaidOne()
        {
            int shopId = AddShop(1);
            int a = AddOrder(shopId, "T1", 0), paid = AddOrder(shopId, "T2", 1);
            CloseView view = new CloseView();
            CloseOrderProductPresenter presenter = new CloseOrderProductPresenter(view);
            presenter.OnLoad(new CloseOrderProductDTO { OrderId = a });
            view.Dto.Reason = "卖家缺货";

            // Closing one of the two products with both flags false leaves the order in state 0,
            // and reloading shows one product still open.
            presenter.OnCommmit(view.Dto, new List<int> { (int)view.Open.Rows[0]["id"] }, false, false);
            Assert.True(view.Suc);
            Assert.Equal(0, Order(a).GetInt("state"));
            presenter.OnLoad(new CloseOrderProductDTO { OrderId = a });
            Assert.Equal(1, view.Open.Rows.Count);
            view.Dto.Reason = "卖家缺货";
            // An empty id list with both flags true closes the rest, moving the order to state 4
            // with the reason saved and one order_close task queued.
            presenter.OnCommmit(view.Dto, new List<int>(), true, true);

            Assert.Null(view.Ex);
            Assert.Equal(4, Order(a).GetInt("state"));
            Assert.Equal("卖家缺货", Order(a).GetString("closeReason"));
            Assert.Equal(1, UploadTasks("order_close"));
            // An order in state 1 is refused: Suc is false and its state is unchanged.
            presenter.OnCommmit(new CloseOrderProductDTO { OrderId = paid }, new List<int>(), true, true);
            Assert.False(view.Suc);
            Assert.Equal(1, Order(paid).GetInt("state"));
        }

        private class DelayView : IDealyTimeView
        {
            public DealyTimeDTO Dto;
            public DataTable Days;
            public Exception Ex;
            public bool Suc;
            public void AfterLoad(DealyTimeDTO dto, Exception ex) { Dto = dto; }
            public void Initial(DataTable dtDays, DealyTimeDTO dto, Exception ex) { Days = dtDays; }
            public void AfterCommit(Exception ex, bool suc) { Ex = ex; Suc = suc; }
        }

        [Fact]
        public void DealyTime_ExtendsTheReceiptDeadlineOfASentOrder()
        {
            int a = AddOrder(AddShop(1), "T1", 2);
            // A fixed deadline is written straight to the order so that both the loaded DTO and
            // the extension can be compared against it.
            DateTime end = new DateTime(2024, 5, 12, 9, 0, 0);
            Entity order = Order(a);
            order["receiveEndTime"] = end;
            order.UpdateByKey();
            DelayView view = new DelayView();
            DealyTimePresenter presenter = new DealyTimePresenter(view);
            presenter.OnLoad(new DealyTimeDTO { OrderId = a });
            Assert.Equal(end, view.Dto.ReceiveEndTime);
            // The first option of the days table has the value "3".
            Assert.Equal("3", view.Days.Rows[0]["value"]);

            view.Dto.DelayDays = 3;
            // Extending by 3 days moves the deadline to end + 3 days and queues one order_delay
            // task.
            presenter.OnCommit(view.Dto, true);

            Assert.True(view.Suc);
            Assert.Equal(end.AddDays(3), Order(a).GetDateTime("receiveEndTime"));
            Assert.Equal(1, UploadTasks("order_delay"));
        }
    }
}
