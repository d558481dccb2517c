/*
 * Drives the upload workflow end to end. Records waiting for upload are found per shop, saved as
 * upload tasks, started through the task list, and run one at a time through
 * UploadOnlinePresenter. The test server's stored data, the task rows and the product rows are
 * then checked. Waiting, MakeTasks and Task wrap the controller jobs so a test can go from
 * products to task ids in one line. Further tests cover a refused product, stopping or manual work
 * during a run, a product deleted before its run, the picture check, retrying a failed task,
 * task-list paging and counts, and an Amazon shop's per-product details.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopClientDTO;
using NetShopClientPresenter;
using NetShopEngine;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NetShop.Tests
{
    public class UploadTests : ProductTestBase
    {
        /// <summary>
        /// Limits the search to product content with the operation types used for product upload;
        /// both Waiting and SelectUploadData take this list.
        /// </summary>
        private static readonly IList<UplaodTypeDTO> ProductTypes = new List<UplaodTypeDTO>
        {
            new UplaodTypeDTO { ContentType = ContentTypeEnum.Product, ListDataOpeType = DataOpeTypeGetter.GetList(ContentTypeEnum.Product, OpeTypeEnum.Upload) }
        };

        /// <summary>
        /// Loads the shop rows by id, in the order given, as the list of entities the upload jobs
        /// take.
        /// </summary>
        private static IList<Entity> Shops(params int[] ids)
        {
            return ids.Select(id => new Entity("sys_shop").FindByKey(id)).ToList();
        }

        /// <summary>
        /// The shops' waiting records as the upload screen finds them.
        /// </summary>
        private static List<WaitUploadDataDTO> Waiting(params int[] shopIds)
        {
            // getdata_search returns its records as the first entry of ResultList; the trailing
            // null is passed as the job's third argument.
            return ((IList<WaitUploadDataDTO>)Run(new UploadTaskController(), "getdata_search", ProductTypes, Shops(shopIds), null).ResultList[0]).ToList();
        }

        /// <summary>
        /// Makes tasks of the records on the upload screen; gives the new tasks' ids.
        /// </summary>
        private static List<int> MakeTasks(List<WaitUploadDataDTO> records)
        {
            // Takes the highest task id before saving, or 0 on an empty table, so that every id
            // above it after the save belongs to the new tasks.
            int last = DbUtil.GetIntBySql("select ifnull(max(id),0) from sys_uploadTaskDetail");
            Assert.True(Run(new UploadTaskController(), "save", records).ExcSuc);
            // Ids come back in ascending order, so the first id is the first task saved.
            return DbUtil.FindDtBySql("select id from sys_uploadTaskDetail where id>{0} order by id", last).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["id"])).ToList();
        }

        private static Entity Task(int taskId)
        {
            return new Entity("sys_uploadTaskDetail").FindByKey(taskId);
        }

        [Fact]
        public void TwoNewProducts_AreQueuedStartedAndUploaded_TheServerHoldsThem()
        {
            int shopId = NewShop(1, "淘宝店", "seller1");
            int a = NewProduct(shopId, "衬衫", "A1");
            int b = NewProduct(shopId, "裤子", "B1");
            List<int> tasks = MakeTasks(Waiting(shopId));
            Assert.Equal(2, tasks.Count);
            // Both tasks are started in one begin call, each given RUNNING_WAIT.
            Run(new UploadTaskListController(), "begin", tasks.ToDictionary(t => t, t => UploadStateEnum.RUNNING_WAIT));

            // Tasks run one after another, and RunUpload waits up to ten seconds for each report.
            foreach (int t in tasks) Assert.True(RunUpload(t).IsSuc);

            List<JObject> items = Server.Load("taobao", "items");
            // The server's item order is not relied on; the names are sorted ordinally before
            // comparing.
            Assert.Equal(new[] { "衬衫", "裤子" }, items.Select(i => (string)i["name"]).OrderBy(n => n, StringComparer.Ordinal).ToArray());
            // Every item holds price 12.5 and the shop's sellerId, which shows price and seller
            // travel with the product.
            Assert.All(items, i => Assert.Equal(12.5m, (decimal)i["price"]));
            Assert.All(items, i => Assert.Equal("seller1", (string)i["sellerId"]));
            Assert.All(tasks, t => Assert.Equal((int)UploadStateEnum.Success, Task(t).GetInt("uploadState")));
            // The server's id of the item is written back into the product's onLineKey.
            Assert.Equal((string)items.Single(i => (string)i["name"] == "裤子")["id"], new Entity("sp_item").FindByKey(b).GetString("onLineKey"));
            // No list operation of the two products is left with isUpload other than 1.
            Assert.Equal(0, DbUtil.GetIntBySql("select count(*) from sp_listOperation where itemId in ({0},{1}) and isUpload<>1", a, b));
        }

        [Fact]
        public void AnEditedAndDelistedProduct_IsUploadedAgain_TheServersItemChanges_AndADownloadKeepsIt()
        {
            int shopId = NewShop(1, "淘宝店", "seller1");
            int id = NewProduct(shopId, "旧名");
            // The first upload puts the item on the server, so the changes below become operations
            // on an existing item.
            RunUpload(MakeTasks(Waiting(shopId)).Single());
            Entity item = null;
            // Name and seller code are changed through the rename screen's controller, and both
            // calls must report true.
            Assert.True(new ChangeNameController().SaveProductName(id.ToString(), "", "新名", ref item) && new ChangeNameController().SaveProductSellerCode(id.ToString(), "", "新码", ref item));
            // Moving the product into stock adds a second operation for the same product.
            Run(new ProductListController(), "EnlistItem", new List<int> { id }, ListOperationEnum.InStock);

            List<int> tasks = MakeTasks(Waiting(shopId));
            // The second round gives one task per operation code, product_instock and
            // product_update.
            Assert.Equal(new[] { "product_instock", "product_update" }, tasks.Select(t => Task(t).GetString("dataOperateCode")).OrderBy(c => c).ToArray());
            foreach (int t in tasks) Assert.True(RunUpload(t).IsSuc);

            JObject online = Server.Load("taobao", "items").Single();
            // The server's item carries both edits and the instock status.
            Assert.Equal(new[] { "新名", "新码", "instock" }, new[] { (string)online["name"], (string)online["code"], (string)online["status"] });
            // SaveDownLoadTask gives null when the download task is saved without error. Running
            // the waiting tasks then downloads the shop's products over the local ones.
            Assert.Null(new DownloadTaskController().SaveDownLoadTask(new[] { new NetShop.Client.DTO.DownloadTaskDTO { ShopId = shopId, ContentType = (int)ContentTypeEnum.Product } }));
            DownloadTaskRunner.RunWaitingTasks();
            item = new Entity("sp_item").FindByKey(id);
            // The download keeps the edited name and code and sets the local state to the in-stock
            // value.
            Assert.Equal(new object[] { "新名", "新码", (int)ProductStateEnum.仓库中 }, new object[] { item.GetString("name"), item.GetString("code"), item.GetInt("state") });
        }

        [Fact]
        public void AnOrderShippedByTheOrderScreens_IsStartedAndUploaded_TheServerHoldsTheShipment()
        {
            int shopId = NewShop(1, "淘宝店", "seller1");
            int orderId = Insert("bill_order", "shopId", shopId, "orderCode", "T100", "state", 1);
            Dictionary<int, UploadStateEnum> begin;
            // SaveDelivery saves the order's shipment and hands back, through begin, the upload
            // tasks to start together with their states.
            new OrderBatchPostPrdController().SaveDelivery(new List<OrderSaveMessageDTO>
                { new OrderSaveMessageDTO { OrderId = orderId, ShipCompanyId = 1, LogisticsCompany = "顺丰速运", LogisticsNo = "123456789012" } }, "淘宝店", 1, out begin);

            // The begin dictionary goes unchanged into the task list's begin job.
            Assert.True(Run(new UploadTaskListController(), "begin", begin).ExcSuc);
            // One shipped order gives one task.
            int task = begin.Keys.Single();
            Assert.True(RunUpload(task).IsSuc);

            // The server's shipment carries the order code as tid, the shop's seller, and the
            // waybill number and company given to SaveDelivery.
            JObject shipment = Server.Load("taobao", "shipments").Single();
            Assert.Equal("T100", (string)shipment["tid"]);
            Assert.Equal("seller1", (string)shipment["sellerId"]);
            Assert.Equal("123456789012", (string)shipment["outSid"]);
            Assert.Equal("顺丰速运", (string)shipment["companyName"]);
            Assert.Equal((int)UploadStateEnum.Success, Task(task).GetInt("uploadState"));
        }

        [Fact]
        public void AProductTheServerRefuses_EndsFailedWithItsMessage()
        {
            // A forbidden word on the server makes it refuse any product whose title contains that
            // word.
            PlatformApi.Post("Taobao", "forbiddenWords", new { word = "假货" });
            int shopId = NewShop(1, "淘宝店", "seller1");
            int id = NewProduct(shopId, "假货手表");
            int task = MakeTasks(Waiting(shopId)).Single();

            UploadView view = RunUpload(task);

            Assert.False(view.IsSuc);
            Assert.Equal("商品标题含有违禁词: 假货", view.ErrMsg);
            Assert.Equal((int)UploadStateEnum.Failed, Task(task).GetInt("uploadState"));
            // The server's message is stored on the task as well as shown in the view.
            Assert.Equal("商品标题含有违禁词: 假货", Task(task).GetString("uploadFailMsg"));
            // The product's list operation is marked -1 after the failed run.
            Assert.Equal(-1, DbUtil.GetIntBySql("select isUpload from sp_listOperation where itemId={0}", id));
            Assert.Empty(Server.Load("taobao", "items"));
        }

        /// <summary>
        /// Two tasks in one upload window, as it runs them: the first is sent, the click comes after
        /// that, and the window starts the second. Gives the second task.
        /// </summary>
        private int SendFirstClickStartSecond(UploadView view, UploadOnlinePresenter presenter, Action click)
        {
            int shopId = NewShop(1, "淘宝店", "seller1");
            NewProduct(shopId, "衬衫");
            NewProduct(shopId, "裤子");
            List<int> tasks = MakeTasks(Waiting(shopId));
            presenter.OnUploadOnline(new UploadOnlineDTO { TaskId = tasks[0] });
            // Done must fire, and report success, for the first task before the click happens.
            Assert.True(view.Done.WaitOne(10000) && view.IsSuc);
            // The click runs after the first task has finished and before the second one starts.
            click();
            // Done is reset so the caller's next wait sees only the second task's report.
            view.Done.Reset();
            presenter.OnUploadOnline(new UploadOnlineDTO { TaskId = tasks[1] });
            // The second task is returned without waiting, and each test decides how that task
            // ends.
            return tasks[1];
        }

        [Fact]
        public void AStopDuringARun_EndsTheNextTaskStoppedAndUnsent()
        {
            UploadView view = new UploadView();
            UploadOnlinePresenter presenter = new UploadOnlinePresenter(view);

            int second = SendFirstClickStartSecond(view, presenter, presenter.OnStopUpload);

            Assert.True(view.Done.WaitOne(10000));
            Assert.False(view.IsSuc);
            // A stop reports failure with no message, unlike a refusal by the server.
            Assert.Null(view.ErrMsg);
            Assert.Single(Server.Load("taobao", "items"));
            // The second task went back to WaitUpload unsent, and the server still holds only the
            // first item.
            Assert.Equal((int)UploadStateEnum.WaitUpload, Task(second).GetInt("uploadState"));
        }

        [Fact]
        public void ManualWorkDuringARun_TheNextTaskWaitsUnsent_UntilAStopEndsIt()
        {
            UploadView view = new UploadView();
            UploadOnlinePresenter presenter = new UploadOnlinePresenter(view);
            ManualResetEvent waiting = new ManualResetEvent(false);

            // Manual work is requested between the tasks. The handler set after OnManualOpe
            // signals once the auto state turns off while the second task starts.
            int second = SendFirstClickStartSecond(view, presenter, () =>
            {
                presenter.OnManualOpe();
                view.OnAuto = auto => { if (!auto) waiting.Set(); };
            });

            // The second task is now waiting in manual mode, and nothing more has been sent.
            Assert.True(waiting.WaitOne(10000));
            Assert.Single(Server.Load("taobao", "items"));
            // Only a stop ends the waiting task, which then reports like a plain stop.
            presenter.OnStopUpload();
            Assert.True(view.Done.WaitOne(10000));
            Assert.False(view.IsSuc);
            Assert.Null(view.ErrMsg);
            Assert.Single(Server.Load("taobao", "items"));
            Assert.Equal((int)UploadStateEnum.WaitUpload, Task(second).GetInt("uploadState"));
        }

        [Fact]
        public void AProductDeletedLocally_EndsItsTaskWithTheCodesMessage()
        {
            int shopId = NewShop(1, "淘宝店", "seller1");
            int id = NewProduct(shopId, "衬衫");
            int task = MakeTasks(Waiting(shopId)).Single();
            // The product row is removed after its task was made, so the run finds no product.
            DbUtil.ExecuteSql("delete from sp_item where id={0}", id);

            UploadView view = RunUpload(task);

            Assert.Equal("该商品已在本地删除", view.ErrMsg);
            Assert.Equal("该商品已在本地删除", Task(task).GetString("uploadFailMsg"));
        }

        [Fact]
        public void ThePictureMoveCheck_BlocksOnlyTheShopWhoseNewProductsHoldForeignPictures()
        {
            // Both shops are on the same platform. Only the first shop's description points at a
            // picture on another host; the second's picture sits under the platform's own files.
            int foreign = NewShop(1, "甲店", "s1");
            int own = NewShop(1, "乙店", "s2");
            NewProduct(foreign, "衬衫", null, "<p><img src=\"http://pics.elsewhere.test/a.jpg\"></p>");
            NewProduct(own, "裤子", null, "<p><img src=\"" + PlatformApi.SiteUrl("Taobao") + "files/b.jpg\"></p>");

            Dictionary<int, string> info;
            // CheckPicMove returns its results keyed by shop id, with a message per blocked shop
            // that names the shop in brackets.
            Dictionary<int, List<int>> blocked = new UploadTaskController().CheckPicMove(Waiting(foreign, own), out info);

            // Only the shop holding the foreign picture is blocked.
            Assert.Equal(new[] { foreign }, blocked.Keys.ToArray());
            Assert.Equal(new[] { foreign }, info.Keys.ToArray());
            Assert.Contains("【甲店】", info[foreign]);
        }

        [Fact]
        public void SelectUploadData_ResetsAFailedTaskInsteadOfMakingAnother_AndCancelDropsTheRecords()
        {
            int shopId = NewShop(1, "淘宝店", "seller1");
            int failed = NewProduct(shopId, "假货手表");
            int fresh = NewProduct(shopId, "衬衫");
            PlatformApi.Post("Taobao", "forbiddenWords", new { word = "假货" });
            // Only the product with the forbidden word gets a task, and that task then fails.
            int task = MakeTasks(Waiting(shopId).Where(r => r.UploadEntityId == failed).ToList()).Single();
            RunUpload(task);
            UploadTaskController controller = new UploadTaskController();

            // Both products are passed in. The failed task is set back to waiting instead of being
            // made again, and only the fresh product comes back to be turned into a task.
            IList<WaitUploadDataDTO> toMake = controller.SelectUploadData(ProductTypes, Shops(shopId), new List<int> { failed, fresh });

            Assert.Equal(new[] { fresh }, toMake.Select(r => r.UploadEntityId).ToArray());
            Assert.Equal((int)UploadStateEnum.WaitUpload, Task(task).GetInt("uploadState"));
            Assert.Null(Task(task).GetString("uploadFailMsg"));
            // OnDeleteData drops the returned records, so the fresh product is no longer found as
            // waiting.
            controller.OnDeleteData(toMake.ToList());
            Assert.DoesNotContain(Waiting(shopId), r => r.UploadEntityId == fresh);
        }

        [Fact]
        public void TheTaskList_ListsPagesAndCountsTheShopsTasks_WithTheMessage()
        {
            int shopId = NewShop(1, "淘宝店", "seller1");
            int other = NewShop(2, "拍拍店", "seller2");
            NewProduct(shopId, "衬衫");
            NewProduct(shopId, "裤子");
            NewProduct(other, "帽子");
            List<int> tasks = MakeTasks(Waiting(shopId, other));
            // The first task is marked done directly through the service, leaving the second task
            // and the other shop's task unstarted.
            new NetShopClientService.UploadOnlineService().SetUploadTaskState(tasks[0], (int)UploadStateEnum.Success, null);
            UploadTaskListController controller = new UploadTaskListController();
            // With the 未上传 filter, the shop filter and PageSize 1, only the shop's second task
            // matches.
            UploadTaskListDTO dto = new UploadTaskListDTO { ShopId = shopId.ToString(), UploadState = NodeUploadStateEnum.未上传, PageSize = 1 };

            DataTable page = null;
            int count = 0;
            string msg = null;
            controller.OnBindingGrid(dto, ref page);
            controller.OnChangePageCount(dto, ref count);
            controller.OnShowUploadMsg(ref msg);

            Assert.Equal(tasks[1], Convert.ToInt32(page.Rows.Cast<DataRow>().Single()["id"]));
            // A single task matches, because the shop's first task is done and the third task
            // belongs to another shop.
            Assert.Equal(1, count);
            Assert.Equal(1, controller.GetUploadCount(shopId));
            // The message counts the tasks of both shops, ignoring the shop filter: two not
            // started and one succeeded.
            Assert.Equal("未开始2个，上传中0个，上传成功1个，上传失败0个，已停止0个", msg);
        }

        [Fact]
        public void StartStopAndDelete_TouchOnlyTasksInTheirStates_TheRefreshReportsTheChanges()
        {
            int shopId = NewShop(1, "淘宝店", "seller1");
            for (int i = 0; i < 3; i++) NewProduct(shopId, "商品" + i);
            List<int> t = MakeTasks(Waiting(shopId));
            UploadTaskListController controller = new UploadTaskListController();
            UploadTaskListDTO dto = new UploadTaskListDTO();
            DataTable rows = null, changed = null, deleted = null;
            string msg = null;
            controller.OnBindingGrid(dto, ref rows);
            // RefreshTime is set after the first bind so the refresh reports only what changes
            // afterwards.
            dto.RefreshTime = DateTime.Now;

            // t[0] and t[1] are started, and t[2] is not.
            Run(controller, "begin", new Dictionary<int, UploadStateEnum> { { t[0], UploadStateEnum.RUNNING_WAIT }, { t[1], UploadStateEnum.RUNNING_WAIT } });
            // Stop turns t[0], given as UPLOADWAIT, into MANUALWPAUSE; the assertions below show
            // t[1], which is not in this call, keeps UPLOADWAIT.
            Run(controller, "stop", new Dictionary<int, UploadStateEnum> { { t[0], UploadStateEnum.UPLOADWAIT }, { t[2], UploadStateEnum.RUNNING_WAIT } });
            // Delete takes grid rows, here the row of t[2] from the first bind.
            Run(controller, "delete", rows.Rows.Cast<DataRow>().Where(r => Convert.ToInt32(r["id"]) == t[2]).ToList());
            controller.OnRefreshGrid(dto, ref rows, ref msg, ref changed, ref deleted);

            Assert.Equal((int)UploadStateEnum.MANUALWPAUSE, Task(t[0]).GetInt("uploadState"));
            Assert.Equal((int)UploadStateEnum.UPLOADWAIT, Task(t[1]).GetInt("uploadState"));
            // After the refresh the grid holds t[1] then t[0], with t[2] gone. changed lists the
            // same two tasks, and deleted holds the removed one.
            Assert.Equal(new[] { t[1], t[0] }, rows.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["id"])).ToArray());
            Assert.Equal(new[] { t[1], t[0] }, changed.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["id"])).ToArray());
            Assert.Equal(t[2], Convert.ToInt32(deleted.Rows[0]["id"]));
        }

        [Fact]
        public void AnAmazonShopsProducts_MakeOneTaskWithADetailEach_DetailsStartStopRestartAndDelete()
        {
            // This shop is on platform 5, whose products share a single task with a detail row per
            // product.
            int shopId = NewShop(5, "亚马逊店", "a1");
            int a = NewProduct(shopId, "书");
            int b = NewProduct(shopId, "笔");
            int task = MakeTasks(Waiting(shopId)).Single();
            Assert.StartsWith("卓越商品上传 ", Task(task).GetString("dataName"));
            UploadDetailController controller = new UploadDetailController();
            UploadDetailDTO dto = new UploadDetailDTO { CurrentUploadTaskId = task.ToString() };
            Func<int, int> state = id => new Entity("sys_uploadTaskDetailList").FindByKey(id).GetInt("uploadState");
            // The task's detail rows, which the next assertion shows point at the products a and b
            // in that order.
            int[] d = controller.OnBindingGrid(dto).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["id"])).ToArray();
            Assert.Equal(new[] { a, b }, d.Select(id => new Entity("sys_uploadTaskDetailList").FindByKey(id).GetInt("targetId")).ToArray());

            // Stop goes by the state given in the dictionary rather than the stored one: d[0],
            // given as 未开始, becomes 用户停止, while d[1], given as Success, is left unstarted.
            dto.DicUploadDetailIdAndUploadState = new Dictionary<int, UploadStateEnum> { { d[0], UploadStateEnum.未开始 }, { d[1], UploadStateEnum.Success } };
            Run(controller, "stop", dto);
            Assert.Equal(new[] { (int)UploadStateEnum.用户停止, (int)UploadStateEnum.未开始 }, d.Select(state).ToArray());
            dto.DicUploadDetailIdAndUploadState = new Dictionary<int, UploadStateEnum> { { d[0], UploadStateEnum.用户停止 } };
            // Begin sets the stopped detail back to 未开始.
            Run(controller, "begin", dto);
            Assert.Equal((int)UploadStateEnum.未开始, state(d[0]));
            // A raw state and a fail message are written straight into the row, which restart then
            // sets back to 未开始.
            DbUtil.ExecuteSql("update sys_uploadTaskDetailList set uploadState=4, uploadFailMsg='x' where id={0}", d[1]);
            dto.LstUploadDetailIds = new List<int> { d[1] };
            Run(controller, "restart", dto);
            Assert.Equal((int)UploadStateEnum.未开始, state(d[1]));
            dto.DicUploadDetailIdAndUploadState = new Dictionary<int, UploadStateEnum> { { d[0], UploadStateEnum.未开始 } };
            // Deleting d[0] leaves a single detail, which is counted under 未开始.
            Run(controller, "delete", dto);
            Assert.Equal(new Dictionary<int, int> { { (int)UploadStateEnum.未开始, 1 } }, controller.OnChangePageCount(dto));
            Assert.True(controller.SelectData(task.ToString()));
        }
    }
}
