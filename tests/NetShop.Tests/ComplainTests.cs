/*
 * Integration tests for complaint handling, driving the complaint presenters through small view
 * classes that just record each callback's arguments. They cover the complaint list with shop
 * filtering and paging, and filing a complaint with or without upload, where the upload reaches a
 * test Server that stands in for the platform. They also cover complaint messages, answers and
 * deletion, and downloading complaints through a task run by DownloadTaskRunner. Shops and orders
 * come from AfterSaleTestBase: AddOrder creates an order with two products and a buyer nick of
 * "buyer" plus the order code. Results are read from the view fields, the database and the test
 * Server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataUtil;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using NetShop.OperateUtil;
using NetShopEngine;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NetShop.Tests
{
    public class ComplainTests : AfterSaleTestBase
    {
        /// <summary>
        /// Stores whatever the list presenter last reported: the page table and total count, the
        /// shops, the order's products, and the delete and answer results. It also keeps the
        /// visibility of the two answer buttons.
        /// </summary>
        private class ListView : IComplainViewView
        {
            public DataTable Dt, Shops, Products;
            public int Count;
            public string DelResult;
            public bool NewVisible, HistoryVisible, NewResult;
            public void AfterLoad(DataTable dt, int count) { Dt = dt; Count = count; }
            public void AfterBindShop(DataTable dt) { Shops = dt; }
            public void AfterBindGridView(DataTable dt, int count) { Dt = dt; Count = count; }
            public void AfterChangePage(DataTable dt, int count) { Dt = dt; Count = count; }
            public void AfterBindOrderProduct(DataTable dt) { Products = dt; }
            public void AfterDelData(string result) { DelResult = result; }
            public void AfterbindComplainButton(bool newVisible, bool callHistoryVisible) { NewVisible = newVisible; HistoryVisible = callHistoryVisible; }
            public void AfterNewComplainOperation(bool result) { NewResult = result; }
        }

        private class MessageView : IComplainMessageView
        {
            public ComplainMessageDTO Dto;
            public Exception Ex;
            public bool Suc;
            public void AfterCommit(Exception ex, bool suc) { Ex = ex; Suc = suc; }
            public void AfterLoad(ComplainMessageDTO dto) { Dto = dto; }
        }

        /// <summary>
        /// Records the complaint form's callbacks, so tests can read back the type list, the loaded
        /// DTO, its products and the commit outcome.
        /// </summary>
        private class FileView : IComplainView
        {
            public DataTable Types;
            public ComplainDTO Dto;
            public IList<EntityCustom> Products;
            public Exception Ex;
            public bool Suc;
            public void Initial(DataTable dtComplainType, ComplainDTO dto, Exception ex) { Types = dtComplainType; Dto = dto; Ex = ex; }
            public void AfterLoad(ComplainDTO dto, Exception ex) { Dto = dto; Ex = ex; }
            public void AfterCommit(Exception ex, bool suc) { Ex = ex; Suc = suc; }
            public void DisplayProduct(IList<EntityCustom> products) { Products = products; }
        }

        /// <summary>
        /// Inserts a complaint row directly, with a fixed type and content, for tests that need
        /// existing complaints without going through the presenter.
        /// </summary>
        private static int AddComplain(int shopId, int orderId, string orderCode, string code, string state)
        {
            return Insert("bill_complain", "shopId", shopId, "bill_order_id", orderId, "orderCode", orderCode, "complainCode", code, "complainType", "违背承诺", "complainState", state, "content", "没有按时发货");
        }

        [Fact]
        public void ComplainList_ListsTheUsersComplaintsByShopAndPage_WithTheOrdersProducts()
        {
            int shop1 = AddShop(1), shop2 = AddShop(2, "seller2");
            int a = AddOrder(shop1, "T1", 2), b = AddOrder(shop2, "T2", 2);
            AddComplain(shop1, a, "T1", "C1", "COMPLAINING");
            AddComplain(shop2, b, "T2", "C2", "COMPLAIN_FINISHED");
            int other = AddShop(1, "other");
            // Moves the third shop to another user, so its complaint is expected to be left out of
            // both the shop list and the complaint list.
            DbUtil.ExecuteSql("update sys_shop set sszgUserName='someone' where id={0}", other);
            AddComplain(other, AddOrder(other, "T3", 2), "T3", "C3", "COMPLAINING");
            ListView view = new ListView();
            ComplainViewPresenter presenter = new ComplainViewPresenter(view);

            presenter.getShopData();
            // With one row per page, the total is expected to be 2 from shop1 and shop2, and page
            // 1 to show C2.
            presenter.OnLoad(new ComplainViewDTO { PageIndex = 1, PageSize = 1 });
            Assert.Equal(2, view.Shops.Rows.Count);
            Assert.Equal(2, view.Count);
            Assert.Equal("C2", view.Dt.Rows.Cast<DataRow>().Single()["complainCode"]);
            // The stored state COMPLAIN_FINISHED is expected to appear under its display name in
            // complainStateName.
            Assert.Equal("投诉已处理", view.Dt.Rows[0]["complainStateName"]);

            presenter.OnChangePage(new ComplainViewDTO { PageIndex = 2, PageSize = 1 });
            Assert.Equal("C1", view.Dt.Rows.Cast<DataRow>().Single()["complainCode"]);
            // Filtering by ShopId limits the grid to that shop's complaint only.
            presenter.BindGridView(new ComplainViewDTO { ShopId = shop2 });
            Assert.Equal(new object[] { "C2" }, view.Dt.Rows.Cast<DataRow>().Select(r => r["complainCode"]));
            presenter.GetOrderProduct("T1");
            // The order created for T1 carries two products, and both are expected in order.
            Assert.Equal(new object[] { "连衣裙", "腰带" }, view.Products.Rows.Cast<DataRow>().Select(r => r["productName"]));
        }

        [Fact]
        public void Complain_FiledOnAnOrderWithUpload_TakesThePlatformsValueOfItsType()
        {
            int shopId = AddShop(1);
            int a = AddOrder(shopId, "T1", 2);
            FileView view = new FileView();
            ComplainPresenter presenter = new ComplainPresenter(view);

            // Loading with a shop and an order fills the view with the three complaint types and a
            // new DTO. The later OnLoad(dto) and OnDisplayProduct fill in the buyer and the
            // order's products.
            presenter.OnLoad(shopId, a);
            Assert.Equal(new object[] { "违背承诺", "恶意骚扰", "恶意评价" }, view.Types.Rows.Cast<DataRow>().Select(r => r["name"]));
            ComplainDTO dto = view.Dto;
            dto.OrderId = a;
            presenter.OnLoad(dto);
            presenter.OnDisplayProduct(dto);
            Assert.Equal("buyerT1", view.Dto.BuyerNick);
            Assert.Equal(2, view.Products.Count);
            dto.ComplainTypeId = 2;
            // The platform-specific value of type 2 is looked up from the shop's platform id and
            // is expected to be stored as complainTypeValue "102".
            dto.SysComplainValue = presenter.GetSysComplainValue(2, presenter.GetSysIdByShopId(shopId));
            dto.Content = "买家反复骚扰";
            // Passing true queues an upload task as well as saving; the task is then run with
            // Upload below.
            presenter.OnCommit(dto, true);

            Assert.Null(view.Ex);
            Assert.True(view.Suc);
            Entity c = new Entity("bill_complain").FindByKey(dto.ComplainId);
            Assert.Equal(new object[] { "T1", "恶意骚扰", "102", "COMPLAINING" }, new object[] { c.GetString("orderCode"), c.GetString("complainType"), c.GetString("complainTypeValue"), c.GetString("complainState") });
            // Type 3 on platform 2 has no value, and the lookup is expected to return 0.
            Assert.Equal(0, presenter.GetSysComplainValue(3, 2));
            Assert.Null(Upload(DbUtil.GetIntBySql("select id from sys_uploadTaskDetail where dataOperateCode='complain_add' and uploadEntityId={0}", dto.ComplainId)));
            JObject online = Server.Load("taobao", "complains").Single();
            Assert.Equal(new object[] { "seller1", "T1", "恶意骚扰", "买家反复骚扰" }, new object[] { (string)online["sellerId"], (string)online["tid"], (string)online["type"], (string)online["content"] });
            // The id the Server gives the uploaded complaint is expected to be written back as the
            // local complainCode.
            Assert.Equal((string)online["id"], new Entity("bill_complain").FindByKey(dto.ComplainId).GetString("complainCode"));
        }

        [Fact]
        public void Complain_WithoutTypeOrContent_IsNotSaved_AndAnUnsentOneIsEditedAgain()
        {
            int shopId = AddShop(1);
            int a = AddOrder(shopId, "T1", 2);
            FileView view = new FileView();
            ComplainPresenter presenter = new ComplainPresenter(view);

            // Content of only a space is rejected like missing content, and a missing
            // ComplainTypeId is rejected too; neither save stores a row.
            presenter.OnCommit(new ComplainDTO { OrderId = a, ComplainTypeId = 1, Content = " " }, false);
            Assert.False(view.Suc);
            presenter.OnCommit(new ComplainDTO { OrderId = a, Content = "内容" }, false);
            Assert.False(view.Suc);
            Assert.Equal(0, new Entity("bill_complain").CountByWhere("1=1"));

            presenter.OnCommit(new ComplainDTO { OrderId = a, ComplainTypeId = 1, Content = "第一次" }, false);
            // Loading by order id alone is expected to return the complaint already saved for that
            // order, so the next commit edits it instead of adding a second row.
            presenter.OnLoad(new ComplainDTO { OrderId = a });
            view.Dto.Content = "改过的";
            presenter.OnCommit(view.Dto, false);
            Assert.Equal(new object[] { "改过的" }, new Entity("bill_complain").GetAll().Select(e => e.GetString("content")));
            // Both commits pass false, so no upload task is queued.
            Assert.Equal(0, new Entity("sys_uploadTaskDetail").CountByWhere("1=1"));
        }

        [Fact]
        public void ComplainMessage_AddedAndUploaded_IsListedHereAndOnTheServersComplaint()
        {
            int shopId = AddShop(1);
            // Seeds the Server with complaint C1 first, so the uploaded message has a complaint to
            // attach to.
            PlatformApi.Post("Taobao", "complains", new { id = "C1", sellerId = "seller1", tid = "T1", status = "COMPLAINING" });
            int c = AddComplain(shopId, AddOrder(shopId, "T1", 2), "T1", "C1", "COMPLAINING");
            MessageView view = new MessageView();
            ComplainMessagePresenter presenter = new ComplainMessagePresenter(view);

            presenter.SaveComplainMessage(new ComplainMessageDTO { ComplainId = c, Message = "已补发，请查收" }, true);
            presenter.getComplainMessage(new ComplainMessageDTO { ComplainId = c });

            Assert.Null(view.Ex);
            Assert.True(view.Suc);
            Assert.Equal("投诉中", view.Dto.ComplainState);
            DataRow m = view.Dto.Messages.Rows.Cast<DataRow>().Single();
            // A message the seller sends is expected to be listed with the sender "卖家" and
            // isUpload 1 once it is saved with upload.
            Assert.Equal(new object[] { "卖家", "已补发，请查收", 1 }, new[] { m["sender"], m["content"], m["isUpload"] });
            int messageId = new Entity("bill_complainMessage").GetAll().Single().GetInt("id");
            Assert.Null(Upload(DbUtil.GetIntBySql("select id from sys_uploadTaskDetail where dataOperateCode='complain_message' and operateId={0}", messageId)));
            // On the Server the same message is stored under the complaint's messages with the
            // seller's id as sender.
            JObject sent = (JObject)Server.Load("taobao", "complains").Single()["messages"].Single();
            Assert.Equal(new[] { "seller1", "已补发，请查收" }, new[] { (string)sent["sender"], (string)sent["content"] });
        }

        [Fact]
        public void ComplainOperations_OpenComplaintIsAnswered_ClosedOneIsNot_UnsentAnswersAndComplaintsDeleted()
        {
            int shopId = AddShop(1);
            int open = AddComplain(shopId, AddOrder(shopId, "T1", 2), "T1", "C1", "COMPLAINING");
            int closed = AddComplain(shopId, AddOrder(shopId, "T2", 2), "T2", "C2", "COMPLAIN_FINISHED");
            ListView view = new ListView();
            ComplainViewPresenter presenter = new ComplainViewPresenter(view);

            presenter.getDoComplainOperation(open);
            // Before any answer exists, the new-answer button is expected to be visible and the
            // history button hidden.
            Assert.Equal(new[] { true, false }, new[] { view.NewVisible, view.HistoryVisible });
            presenter.newComplainOperation(new ComplainViewDTO { ComplainId = open, Content = "稍后答复" }, false);
            Assert.True(view.NewResult);
            // After one answer saved without upload and one with upload, both buttons are expected
            // to be visible.
            presenter.newComplainOperation(new ComplainViewDTO { ComplainId = open, Content = "已答复" }, true);
            presenter.getDoComplainOperation(open);
            Assert.Equal(new[] { true, true }, new[] { view.NewVisible, view.HistoryVisible });
            // A finished complaint is expected to refuse a new answer and to hide the new-answer
            // button.
            presenter.newComplainOperation(new ComplainViewDTO { ComplainId = closed, Content = "答复" }, true);
            Assert.False(view.NewResult);
            presenter.getDoComplainOperation(closed);
            Assert.False(view.NewVisible);

            // Deleting answers is expected to remove only the one saved without upload, leaving
            // "已答复".
            presenter.delComplainOperation(open);
            Assert.Equal(new[] { "已答复" }, new Entity("bill_complainMessage").GetAll().Select(e => e.GetString("content")));
            // Ids are passed as one comma-separated string; the result text reports the number of
            // complaints deleted, and their messages go with them.
            presenter.delComplainData(open + "," + closed);
            Assert.Equal("成功删除2条投诉", view.DelResult);
            Assert.Equal(0, new Entity("bill_complainMessage").CountByWhere("1=1"));
        }

        /// <summary>
        /// Records the type and state lists the download form is initialised with.
        /// </summary>
        private class DownloadView : IDownloadComplainView
        {
            public DataTable Types, States;
            public void AfterComplainInit(DataTable typeList, DataTable stateList) { Types = typeList; States = stateList; }
        }

        [Fact]
        public void ComplainDownload_TaskWithTheChosenState_TakesThoseComplaintsWithTheirMessages()
        {
            int shopId = AddShop(1);
            int a = AddOrder(shopId, "T1", 2);
            DownloadView view = new DownloadView();
            new DownloadComplainPresenter(view).getComplainInit();
            Assert.Equal(new object[] { "违背承诺", "恶意骚扰", "恶意评价" }, view.Types.Rows.Cast<DataRow>().Select(r => r["name"]));
            Assert.Equal(new object[] { "COMPLAINING", "COMPLAIN_FINISHED" }, view.States.Rows.Cast<DataRow>().Select(r => r["value"]));
            PlatformApi.Post("Taobao", "complains", new { id = "C1", sellerId = "seller1", tid = "T1", buyerNick = "buyerT1", type = "违背承诺", status = "COMPLAINING", content = "没有按时发货",
                messages = new[] { new { sender = "buyerT1", content = "请尽快处理" }, new { sender = "seller1", content = "已发货" } } });
            // C2 is finished and belongs to an unknown order, so a download limited to COMPLAINING
            // is expected to skip it.
            PlatformApi.Post("Taobao", "complains", new { id = "C2", sellerId = "seller1", tid = "T9", status = "COMPLAIN_FINISHED" });

            // Queues a download task for the shop with ContentType 3 and the chosen state;
            // RunWaitingTasks then runs every waiting task.
            new ComplainViewPresenter(new ListView()).newDownload(new List<DownloadTaskDTO> { new DownloadTaskDTO { ShopId = shopId, ContentType = 3, ComplainState = "COMPLAINING" } });
            DownloadTaskRunner.RunWaitingTasks();

            Entity c = new Entity("bill_complain").GetAll().Single();
            // The downloaded complaint is expected to be linked to the local order a by matching
            // its tid T1.
            Assert.Equal(new object[] { "C1", a, "违背承诺", "COMPLAINING", "没有按时发货" },
                new object[] { c.GetString("complainCode"), c.GetInt("bill_order_id"), c.GetString("complainType"), c.GetString("complainState"), c.GetString("content") });
            // The buyer's message keeps the buyer's nick as sender, while the seller's own message
            // is expected to be stored as "卖家".
            Assert.Equal(new[] { "buyerT1:请尽快处理", "卖家:已发货" }, new Entity("bill_complainMessage").GetAll().Select(m => m.GetString("sender") + ":" + m.GetString("content")));
            // The task's state is checked by its display name, looked up in sys_sysEnum under code
            // 'xzzt'.
            Assert.Equal("已完成", DbUtil.GetStringBySql("select e.name from sys_downloadTask t inner join sys_sysEnum e on e.code='xzzt' and e.value=cast(t.state as text)"));
        }
    }
}
