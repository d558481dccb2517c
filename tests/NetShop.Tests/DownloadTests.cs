/*
 * Covers download tasks from end to end. Helpers post products and orders to the platform server
 * through `PlatformApi`, and tasks are saved through the task controllers into `sys_downloadTask`.
 * `DownloadTaskRunner` then runs every waiting task synchronously, so assertions can read
 * `sp_item`, `bill_order`, task states and the per-record rows in `sys_downloadTaskDetail`
 * immediately afterwards. Other tests drive the list and detail controllers' stop, begin, restart,
 * delete and revert actions through `Run`, each given the state the caller believes a task or
 * record is in. They also cover paused tasks with a failure reason and the download limit for
 * users who have not paid.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopClientDTO;
using DownloadTaskDTO = NetShop.Client.DTO.DownloadTaskDTO;
using NetShopClientPresenter;
using NetShopEngine;
using Xunit;

namespace NetShop.Tests
{
    /// <summary>
    /// Download tasks made through their controllers and run by the download engine against the
    /// stand-in server, which holds products and orders of the seller "s1".
    /// </summary>
    public class DownloadTests : ProductTestBase
    {
        /// <summary>
        /// Records that the notice presenter called `AfterCommit`.
        /// </summary>
        private class FailView : NetShopClientIView.IAddSpecificProductFailView
        {
            public bool Committed;

            public void AfterCommit()
            {
                Committed = true;
            }
        }

        /// <summary>
        /// Posts one product with code "C"+id and a single SKU coded "S"+id; with a picture, the
        /// image bytes are uploaded first so the posted URL points to an existing file.
        /// </summary>
        private void PostProduct(string id, string name, string status = "onsale", string shopSorts = "新品", string sellerId = "s1", bool withPicture = false)
        {
            List<string> pictures = new List<string>();
            if (withPicture)
            {
                PlatformApi.SendBytes("POST", Server.BaseUrl + "taobao/files/items/" + id + ".jpg", Encoding.ASCII.GetBytes("jpg" + id), "image/jpeg");
                pictures.Add(Server.BaseUrl + "taobao/files/items/" + id + ".jpg");
            }
            PlatformApi.Post("Taobao", "items", new
            {
                id, sellerId, name, code = "C" + id, price = 9.9m, nums = 5, status, isRmd = true, spSortId = 50010, shopSortNames = shopSorts,
                content = "<p>" + name + "</p>", pictures,
                properties = new[] { new { propertyId = 20000, name = "品牌", value = "自有" } },
                skus = new[] { new { id = "sku" + id, sellProInfos = "颜色:红", price = 9.9m, nums = 5, code = "S" + id } }
            });
        }

        /// <summary>
        /// Posts an order with one line item referring to product 1001.
        /// </summary>
        private static void PostOrder(string id, string status, string sellerId = "s1")
        {
            PlatformApi.Post("Taobao", "orders", new
            {
                id, sellerId, status, buyerNick = "买家" + id, tradeTime = "2024-05-10 08:00:00", payment = 20m, postFee = 5m, receiverName = "张三",
                items = new[] { new { productGUID = "1001", productName = "T恤", productSellProperty = "颜色:红", price = 7.5m, nums = 2, totalPrice = 15m } }
            });
        }

        /// <summary>
        /// One category (50010) and its brand property, then three products and two orders. 1001 is
        /// on sale with a picture in 新品; 1002 is in stock with no shop sort; 1003 is on sale in 新品
        /// and 冬装. T1 is waiting to be sent and T2 is finished.
        /// </summary>
        private void PostShopData()
        {
            PlatformApi.Post("Taobao", "categories", new { id = 50010, name = "女装", parentId = 0 });
            PlatformApi.Post("Taobao", "properties", new { sortId = 50010, name = "品牌", keys = "20000", value = "自有" });
            PostProduct("1001", "T恤", withPicture: true);
            PostProduct("1002", "衬衫", "instock", "");
            PostProduct("1003", "外套", "onsale", "新品,冬装");
            PostOrder("T1", "WAIT_SELLER_SEND_GOODS");
            PostOrder("T2", "TRADE_FINISHED");
        }

        private static List<DownloadTaskDTO> SaveTasks(params DownloadTaskDTO[] tasks)
        {
            // A null result means the save succeeded; callers then read each DTO's Id, which is
            // unset when the DTOs are built, so the save has to fill it in.
            Assert.Null(new DownloadTaskController().SaveDownLoadTask(tasks));
            return tasks.ToList();
        }

        private static DataRow Task(int taskId, bool inBin = false)
        {
            // Returns the task's grid row, or null if the task is not in the chosen list (normal
            // or bin).
            return new DownloadTaskListController().OnBindingGrid(new DownloadTaskListDTO { IsDelete = inBin }).Rows.Cast<DataRow>()
                .SingleOrDefault(r => System.Convert.ToInt32(r["id"]) == taskId);
        }

        private static DownloadStateEnum State(int taskId)
        {
            return (DownloadStateEnum)DbUtil.GetIntBySql("select state from sys_downloadTask where id={0}", taskId);
        }

        [Fact]
        public void ProductAndOrderTasks_Run_TakeTheShopsProductsAndOrdersIntoTheDatabase()
        {
            int shopId = AddShop(1, "s1");
            PostShopData();
            List<DownloadTaskDTO> tasks = SaveTasks(new DownloadTaskDTO { ShopId = shopId, ContentType = (int)ContentTypeEnum.Product },
                new DownloadTaskDTO { ShopId = shopId, ContentType = (int)ContentTypeEnum.OrderInfo });

            // Runs every waiting task to the end before returning.
            DownloadTaskRunner.RunWaitingTasks();

            foreach (DownloadTaskDTO task in tasks)
            {
                DataRow row = Task(task.Id);
                Assert.Equal("已完成", row["stateName"]);
                // total and done are equal for each finished task.
                Assert.Equal(row["total"], row["done"]);
            }
            DataRow counts = new ProductListController().OnGetGoodsCountInfo(shopId, 1).Rows[0];
            Assert.Equal(3, DbUtil.GetIntBySql("select count(*) from sp_item where shopId={0} and isTmp=0", shopId));
            // Two of the three products, 1001 and 1003, are on sale.
            Assert.Equal(2, System.Convert.ToInt32(counts["onSaleCount"]));
            Entity item = new Entity("sp_item").GetFirstByWhere("shopId={0} and onLineKey={1}", shopId, "1001");
            int itemId = item.GetInt("id");
            Assert.Equal("T恤", item.GetString("name"));
            Assert.Equal("新品", item.GetString("shopSortNames"));
            Assert.Equal("<p>T恤</p>", new ProductDetailController().GetContent(false, itemId));
            Assert.Equal("自有", DbUtil.GetStringBySql("select value from sp_property where itemId={0} and name={1}", itemId, "品牌"));
            Assert.Equal("S1001", DbUtil.GetStringBySql("select code from sp_sellProperty where itemId={0}", itemId));
            // localPath is relative to the program folder, so it is appended to
            // `CurrentDomainDirectory`.
            Assert.Equal("jpg1001", File.ReadAllText(CommonUtil.AppConfig.CurrentDomainDirectory + DbUtil.GetStringBySql("select localPath from sp_pictures where itemId={0}", itemId)));
            Assert.Equal("女装", DbUtil.GetStringBySql("select name from sys_sysSort where id=50010"));
            Assert.Equal(1, DbUtil.GetIntBySql("select count(*) from sys_sysProperty where sortId=50010"));
            // "新品,冬装" is split on the comma and 新品 appears only once, giving two shop sorts.
            Assert.Equal(new[] { "冬装", "新品" }, new ProductListController().GetShopSortDt(shopId).Rows.Cast<DataRow>().Select(r => (string)r["sortName"]).OrderBy(n => n));

            // Sorted by orderCode: T1 (waiting to be sent) is stored as state 1, and T2 (finished)
            // as state 3.
            Assert.Equal(new[] { 1, 3 }, DbUtil.FindDtBySql("select state from bill_order where shopId={0} order by orderCode", shopId).Rows.Cast<DataRow>().Select(r => System.Convert.ToInt32(r[0])));
            Assert.Equal("T恤", DbUtil.GetStringBySql("select p.productName from bill_orderProduct p inner join bill_order o on o.id=p.bill_order_id where o.orderCode={0}", "T1"));
            Assert.Equal("1001", DbUtil.GetStringBySql("select p.productGUID from bill_orderProduct p inner join bill_order o on o.id=p.bill_order_id where o.orderCode={0}", "T1"));
        }
    
        [Fact]
        public void AutoDownloadOrder_OfANewShop_QueuesOneOrderTaskAtATime_WhichTakesTheNewOrders()
        {
            int shopId = AddShop(1, "s1");
            // The last flag turns on automatic order download for the new shop.
            new ShopController().CreateDownloadTaskAfterNewShop(shopId, 1, false, false, true);
            PostOrder("T1", "WAIT_SELLER_SEND_GOODS");

            DownloadTaskRunner.QueueAutoOrderDownloads();
            // The second call adds nothing while an order task is already queued, so the count
            // stays at 1.
            DownloadTaskRunner.QueueAutoOrderDownloads();
            Assert.Equal(1, DbUtil.GetIntBySql("select count(*) from sys_downloadTask where shopId={0} and contentType=2", shopId));
            DownloadTaskRunner.RunWaitingTasks();
            PostOrder("T2", "WAIT_SELLER_SEND_GOODS");
            // A new automatic task after T2 was posted brings the order total to 2.
            DownloadTaskRunner.QueueAutoOrderDownloads();
            DownloadTaskRunner.RunWaitingTasks();

            Assert.Equal(2, DbUtil.GetIntBySql("select count(*) from bill_order where shopId={0}", shopId));
        }

        [Fact]
        public void TaskConditions_ReadBack_WithTheFormsLists()
        {
            int shopId = AddShop(2, "s1");
            int sortId = NewShopSort(shopId, "新品");
            List<DownloadTaskDTO> tasks = SaveTasks(new DownloadTaskDTO { ShopId = shopId, ContentType = (int)ContentTypeEnum.Product, ShopSortId = sortId, ProductState = "onsale" },
                new DownloadTaskDTO { ShopId = shopId, ContentType = (int)ContentTypeEnum.OrderInfo, OrderState = "DS_WAIT_SELLER_DELIVERY" });

            LookDownloadTaskController look = new LookDownloadTaskController();
            int sysId;
            string name;
            look.GetSysID(shopId, out sysId, out name);
            Assert.Equal(2, sysId);
            Assert.Equal("店s1", name);
            DownloadTaskDTO product = look.GetConditionByTaskId(tasks[0].Id, ContentTypeEnum.Product);
            Assert.Equal(sortId, product.ShopSortId);
            Assert.Equal("onsale", product.ProductState);
            // IsRmd was not set on the saved task, so it reads back as null.
            Assert.Null(product.IsRmd);
            Assert.Equal("DS_WAIT_SELLER_DELIVERY", new DownloadTaskController().GetConditionByTaskId(tasks[1].Id, ContentTypeEnum.OrderInfo).OrderState);

            DownloadProductController products = new DownloadProductController();
            Assert.Equal("新品", products.OnInitialShopCategory(shopId).Rows[0]["sortName"]);
            // The product statuses offered for sysId 2, in the expected order.
            Assert.Equal(new[] { "onsale", "instock" }, products.OnInitialProductStatus(sysId).Rows.Cast<DataRow>().Select(r => (string)r["value"]));
            DataTable orderStates, complainStates, afterSaleStates;
            System.Exception ex;
            new DownloadOrderController().onLoad(out orderStates, out complainStates, out afterSaleStates, out ex, sysId);
            Assert.Null(ex);
            Assert.Contains("DS_WAIT_SELLER_DELIVERY", orderStates.Rows.Cast<DataRow>().Select(r => (string)r["value"]));
            Assert.True(complainStates.Rows.Count > 0 && afterSaleStates.Rows.Count > 0);
        }

        [Fact]
        public void Conditions_TakeOnlyTheRecordsThatHoldThem()
        {
            int shopId = AddShop(1, "s1");
            PostShopData();
            // A product of seller s2, which none of the shop's tasks may take.
            PostProduct("1004", "别家的", sellerId: "s2");
            int winter = NewShopSort(shopId, "冬装");
            // Trace: on sale and recommended gives 1001 and 1003 (1002 is in stock); the 冬装 sort
            // gives only 1003; the finished-orders task takes only T2.
            List<DownloadTaskDTO> tasks = SaveTasks(
                new DownloadTaskDTO { ShopId = shopId, ContentType = (int)ContentTypeEnum.Product, ProductState = "onsale", IsRmd = "true" },
                new DownloadTaskDTO { ShopId = shopId, ContentType = (int)ContentTypeEnum.Product, ShopSortId = winter },
                new DownloadTaskDTO { ShopId = shopId, ContentType = (int)ContentTypeEnum.OrderInfo, OrderState = "TRADE_FINISHED" });

            DownloadTaskRunner.RunWaitingTasks();

            string Keys(int taskId) => string.Join(",", DbUtil.FindDtBySql("select dataKey from sys_downloadTaskDetail where taskId={0} order by dataKey", taskId).Rows.Cast<DataRow>().Select(r => r[0]));
            Assert.Equal("1001,1003", Keys(tasks[0].Id));
            Assert.Equal("1003", Keys(tasks[1].Id));
            Assert.Equal("T2", Keys(tasks[2].Id));
            // Only T2 becomes an order.
            Assert.Equal(1, DbUtil.GetIntBySql("select count(*) from bill_order"));
        }

        [Fact]
        public void StoppedTask_BegunAgain_RunsToTheEnd_AndARestartListsTheShopAnew()
        {
            int shopId = AddShop(1, "s1");
            PostShopData();
            int taskId = SaveTasks(new DownloadTaskDTO { ShopId = shopId, ContentType = (int)ContentTypeEnum.Product })[0].Id;
            DownloadTaskListController controller = new DownloadTaskListController();

            // The dictionary gives the state the caller believes the task is in; stopping from
            // INIT keeps the runner from downloading anything.
            Assert.True(Run(controller, "stop", new Dictionary<int, DownloadStateEnum> { { taskId, DownloadStateEnum.INIT } }).ExcSuc);
            DownloadTaskRunner.RunWaitingTasks();
            Assert.Equal("已停止", Task(taskId)["stateName"]);
            Assert.Equal(0, DbUtil.GetIntBySql("select count(*) from sp_item"));

            Assert.True(Run(controller, "begin", new Dictionary<int, DownloadStateEnum> { { taskId, DownloadStateEnum.STOPED } }).ExcSuc);
            DownloadTaskRunner.RunWaitingTasks();
            Assert.Equal(DownloadStateEnum.FINISH, State(taskId));
            Assert.Equal(3, DbUtil.GetIntBySql("select count(*) from sp_item"));

            // The caller claims RUNING but the task is FINISH, so the stop is refused with a count
            // of failures and the state stays unchanged.
            NetShop.Common.ExcResult stale = Run(controller, "stop", new Dictionary<int, DownloadStateEnum> { { taskId, DownloadStateEnum.RUNING } });
            Assert.Equal("共有1个任务未停止成功", stale.Ex.Message);
            Assert.Equal(DownloadStateEnum.FINISH, State(taskId));

            PostProduct("1005", "裙子");
            // Restart lists the shop again, so the product posted after the first run is also
            // taken: four in total.
            Assert.True(Run(controller, "restart", new Dictionary<int, ContentTypeEnum> { { taskId, ContentTypeEnum.Product } }).ExcSuc);
            DownloadTaskRunner.RunWaitingTasks();
            Assert.Equal(4, Task(taskId)["done"]);
            Assert.Equal(4, DbUtil.GetIntBySql("select count(*) from sp_item"));
        }

        [Fact]
        public void DeletedTask_IsPausedInTheBin_Restored_ThenDeletedForever()
        {
            int shopId = AddShop(1, "s1");
            int taskId = SaveTasks(new DownloadTaskDTO { ShopId = shopId, ContentType = (int)ContentTypeEnum.OrderInfo, OrderState = "TRADE_FINISHED" })[0].Id;
            DownloadTaskListController controller = new DownloadTaskListController();
            // One second in the past, so the refresh treats later changes as new.
            DownloadTaskListDTO list = new DownloadTaskListDTO { LastRefreshTime = System.DateTime.Now.AddSeconds(-1) };

            // A deleted task moves to the bin, and the runner leaves it paused.
            Assert.True(Run(controller, "delete", new Dictionary<int, DownloadStateEnum> { { taskId, DownloadStateEnum.INIT } }).ExcSuc);
            DownloadTaskRunner.RunWaitingTasks();
            Assert.Null(Task(taskId));
            Assert.Equal("已暂停", Task(taskId, true)["stateName"]);
            DataTable shown, changed, left;
            string msg;
            // The id passed in comes back in the left table, and nothing is reported as changed.
            controller.OnRefreshGrid(list, out shown, out msg, taskId.ToString(), out changed, out left);
            Assert.Equal(taskId, System.Convert.ToInt32(left.Rows[0]["id"]));
            Assert.Equal(0, changed.Rows.Count);

            // Revert brings the task back as SERVER_PAUSE, and the next refresh reports it as
            // changed.
            Assert.True(Run(controller, "revert", new List<int> { taskId }).ExcSuc);
            Assert.Equal(DownloadStateEnum.SERVER_PAUSE, State(taskId));
            controller.OnRefreshGrid(list, out shown, out msg, "", out changed, out left);
            Assert.Equal(taskId, System.Convert.ToInt32(changed.Rows[0]["id"]));

            Assert.True(Run(controller, "deleteForever", new List<int> { taskId }).ExcSuc);
            // Deleting forever removes both the task and its order-condition row; a later revert
            // has nothing to restore.
            Assert.Equal(0, DbUtil.GetIntBySql("select count(*) from sys_downloadTask") + DbUtil.GetIntBySql("select count(*) from sys_downloadOrderCondition"));
            Assert.False(Run(controller, "revert", new List<int> { taskId }).ExcSuc);
        }

        [Fact]
        public void PlatformThatCantBeRead_PausesTheTaskWithTheReason_ABeginTakesItUpAgain()
        {
            // The shop has an empty seller id, so reading the platform fails.
            int shopId = AddShop(1, "");
            PostShopData();
            int taskId = SaveTasks(new DownloadTaskDTO { ShopId = shopId, ContentType = (int)ContentTypeEnum.Product })[0].Id;

            DownloadTaskRunner.RunWaitingTasks();

            DownloadTaskListController controller = new DownloadTaskListController();
            DataTable shown, changed, left;
            string msg;
            controller.OnRefreshGrid(new DownloadTaskListDTO(), out shown, out msg, taskId.ToString(), out changed, out left);
            // The task is paused with the reason in its msg column, and the engine reports idle.
            Assert.Equal(DownloadStateEnum.SERVER_PAUSE, (DownloadStateEnum)System.Convert.ToInt32(shown.Rows[0]["state"]));
            Assert.Contains("读取平台数据失败", msg);
            Assert.Equal(msg, shown.Rows[0]["msg"]);
            Assert.Equal("下载引擎空闲", controller.OnShowDownloadMsg());

            // With the seller id set, a begin from SERVER_PAUSE runs all three products.
            DbUtil.ExecuteSql("update sys_shop set sellerId={0} where id={1}", "s1", shopId);
            Run(controller, "begin", new Dictionary<int, DownloadStateEnum> { { taskId, DownloadStateEnum.SERVER_PAUSE } });
            DownloadTaskRunner.RunWaitingTasks();
            Assert.Equal(3, Task(taskId)["done"]);
        }

        [Fact]
        public void ChosenProducts_AnUnpaidUserGetsTheDaysCount_ThenIsRefused_APaidUserIsNot()
        {
            int shopId = AddShop(1, "s1");
            PostShopData();
            PostProduct("2001", "别家的", sellerId: "s2");
            SpecificProductDownloadController controller = new SpecificProductDownloadController();
            string code, message, action;
            bool showMessage, showAction, isNoLimit;
            int used;
            // A user who has not paid has a limit, is shown the action, and has used nothing yet.
            controller.GetPayMessage(out code, out message, out showMessage, out action, out showAction, out isNoLimit, out used);
            Assert.False(isNoLimit);
            Assert.True(showAction);
            Assert.Equal(0, used);

            // 1002 belongs to the shop, 9999 does not exist and 2001 belongs to s2; only 1002 is
            // downloaded, and the other two are aborted, the first with a message naming 9999.
            List<DownloadTaskDetailDTO> chosen = new[] { "1002", "9999", "2001" }.Select(k => new DownloadTaskDetailDTO { DataKey = k }).ToList();
            Assert.True(controller.OnSaveClose(chosen, shopId, 1, true));
            DownloadTaskRunner.RunWaitingTasks();
            DataTable details = DbUtil.FindDtBySql("select dataKey, state, msg from sys_downloadTaskDetail order by id");
            Assert.Equal(new[] { DownloadStateEnum.AlreadyDownload, DownloadStateEnum.AbortToDownload, DownloadStateEnum.AbortToDownload },
                details.Rows.Cast<DataRow>().Select(r => (DownloadStateEnum)System.Convert.ToInt32(r["state"])).ToArray());
            Assert.Contains("9999", (string)details.Rows[1]["msg"]);
            Assert.Equal("衬衫", DbUtil.GetStringBySql("select name from sp_item where shopId={0}", shopId));
            Assert.Equal(DownloadStateEnum.FINISH, State(DbUtil.GetIntBySql("select max(id) from sys_downloadTask")));

            List<DownloadTaskDetailDTO> more = Enumerable.Range(1, 8).Select(i => new DownloadTaskDetailDTO { DataKey = "T" + i }).ToList();
            // Eight more keys exceed the unpaid limit, so no task is saved and the count stays at
            // one.
            Assert.False(controller.OnSaveClose(more, shopId, 1, false));
            Assert.Equal(1, DbUtil.GetIntBySql("select count(*) from sys_downloadTask"));
            FailView notice = new FailView();
            // NotShowAgain stores "true" under AppConfig/Navigate/address.
            new AddSpecificProductFailPresenter(notice).OnCommit(new AddSpecificProductFailDTO { NotShowAgain = true });
            Assert.True(notice.Committed);
            Assert.Equal("true", new BaseController().GetUserConfig("AppConfig", "Navigate", "address"));

            // After payment the same eight are accepted; used is then 11, the first three keys
            // plus these eight.
            PlatformApi.Send("POST", Server.BaseUrl + "account/pay", new { userName = "tester", paid = true });
            Assert.True(controller.OnSaveClose(more, shopId, 1, false));
            controller.GetPayMessage(out code, out message, out showMessage, out action, out showAction, out isNoLimit, out used);
            Assert.True(isNoLimit);
            Assert.Equal(11, used);
        }

        [Fact]
        public void TaskRecords_PagedByState_StoppedBegunRestartedAndDeleted()
        {
            int shopId = AddShop(1, "s1");
            PostShopData();
            int taskId = SaveTasks(new DownloadTaskDTO { ShopId = shopId, ContentType = (int)ContentTypeEnum.Product })[0].Id;
            DownloadTaskRunner.RunWaitingTasks();
            DownloadDetailController controller = new DownloadDetailController();
            // Three records with a page size of 2 leave exactly one row on page 2, and index 0 of
            // the counts holds the total.
            DownloadDetailDTO dto = new DownloadDetailDTO { TaskId = taskId, PageIndex = 2, PageSize = 2 };

            Assert.Equal(3, controller.OnChangePageCount(dto)[0]);
            int last = DataConvert.ToInt(controller.OnBindingGrid(dto).Rows.Cast<DataRow>().Single()["id"]);
            dto.LstDownloadDetailIds.Add(last);
            // Restarting that record puts its task back into WAIT.
            Assert.True(Run(new DownloadDetailController(), "restart", dto).ExcSuc);
            Assert.Equal(DownloadStateEnum.WAIT, State(taskId));

            dto.DicDownloadDetailIdAndDownloadState[last] = DownloadStateEnum.Wait;
            Assert.True(Run(new DownloadDetailController(), "stop", dto).ExcSuc);
            // Filtering by AlreadyStop on page 1 shows only the stopped record.
            dto.State = (int)DownloadStateEnum.AlreadyStop;
            dto.PageIndex = 1;
            Assert.Equal(last, DataConvert.ToInt(controller.OnBindingGrid(dto).Rows.Cast<DataRow>().Single()["id"]));

            dto.DicDownloadDetailIdAndDownloadState[last] = DownloadStateEnum.AlreadyStop;
            // Begin reruns the record, so the task finishes with all three downloaded.
            Assert.True(Run(new DownloadDetailController(), "begin", dto).ExcSuc);
            DownloadTaskRunner.RunWaitingTasks();
            Assert.Equal(DownloadStateEnum.FINISH, State(taskId));
            Assert.Equal(3, controller.OnChangePageCount(dto)[(int)DownloadStateEnum.AlreadyDownload]);

            // Deleting the record leaves two in total.
            Assert.True(Run(new DownloadDetailController(), "delete", dto).ExcSuc);
            Assert.Equal(2, controller.OnChangePageCount(dto)[0]);
        }

        [Fact]
        public void TaskRecords_StopTakesOnlyWaitingOrRunningOnes_BeginOnlyStoppedOrFailedOnes()
        {
            int shopId = AddShop(1, "s1");
            PostShopData();
            int taskId = SaveTasks(new DownloadTaskDTO { ShopId = shopId, ContentType = (int)ContentTypeEnum.Product })[0].Id;
            DownloadTaskRunner.RunWaitingTasks();
            DownloadDetailDTO dto = new DownloadDetailDTO { TaskId = taskId, PageIndex = 1, PageSize = 10 };
            foreach (DataRow row in new DownloadDetailController().OnBindingGrid(dto).Rows)
            {
                // Every record is marked as already downloaded.
                dto.DicDownloadDetailIdAndDownloadState[DataConvert.ToInt(row["id"])] = DownloadStateEnum.AlreadyDownload;
            }

            // Both calls report success, yet neither changes an already-downloaded record: all
            // three stay downloaded and the task stays FINISH.
            Assert.True(Run(new DownloadDetailController(), "stop", dto).ExcSuc);
            Assert.True(Run(new DownloadDetailController(), "begin", dto).ExcSuc);

            Assert.Equal(3, new DownloadDetailController().OnChangePageCount(dto)[(int)DownloadStateEnum.AlreadyDownload]);
            Assert.Equal(DownloadStateEnum.FINISH, State(taskId));
        }
    }
}
