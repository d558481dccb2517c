/*
 * Covers the sync controller, which opens, closes and expires download syncs on the platform and
 * lists pending deletions. It also runs the data-move and data-update presenters through minimal
 * views. Sync tests check both sides: local rows through `GetShopSynchDataByShopId`, filtered by a
 * state of 1 (open), 0 (closed) or 2 (expired), and remote records through `Server.Load`. The
 * presenter tests drive the same calls a form would make, in the same order, and then inspect the
 * database and the view.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShopClientIView;
using NetShopClientPresenter;
using NetShopEngine;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NetShop.Tests
{
    public class DataTests : TestBase
    {
        /// <summary>
        /// `SaveShop` returns the new key, and `FindByKey` loads the full `sys_shop` row; the
        /// SellerId and AwsSecret set here are checked later in the Amazon test.
        /// </summary>
        private static Entity NewShop(string name, int sysId, string account)
        {
            return new Entity("sys_shop").FindByKey(SaveShop(new ShopDTO { Name = name, SysId = sysId, UserName = account, SellerId = "A1", AppKey = "k", AppSecret = "s", AwsSecret = "w" }));
        }

        [Fact]
        public void SynchDownload_OpenedAndClosedOnThePlatform()
        {
            Entity shop = NewShop("小店", 1, "seller1");
            SynchDataController controller = new SynchDataController();

            // A null return means success; a record id of 0 asks for a new sync record.
            Assert.Null(controller.OpenSynchDownload(shop, (int)ContentTypeEnum.Product, 0));
            // The remote record is created from the shop's UserName, with state 1 meaning open.
            JObject remote = Server.Load("taobao", "synch").Single();
            Assert.Equal("seller1", (string)remote["account"]);
            Assert.Equal(1, (int)remote["state"]);
            DataRow data = controller.GetShopSynchDataByShopId(shop.GetInt("id"), 1).Rows.Cast<DataRow>().Single();
            Assert.Equal("已开启", controller.GetSynchStateName((int)data["state"]));

            // Closing uses the local row id and changes both copies: the remote state becomes 0,
            // and the local row moves from the open list to the closed list.
            Assert.Null(controller.CloseSynchDownload((int)data["id"]));
            Assert.Equal(0, (int)Server.Load("taobao", "synch").Single()["state"]);
            Assert.Single(controller.GetShopSynchDataByShopId(shop.GetInt("id"), 0).Rows);

            // Passing the existing id reopens that same record; the Single on the next line shows
            // no second remote record was made.
            Assert.Null(controller.OpenSynchDownload(shop, (int)ContentTypeEnum.Product, (int)data["id"]));
            Assert.Equal(1, (int)Server.Load("taobao", "synch").Single()["state"]);
        }

        [Fact]
        public void SynchDownload_OfOrdersOpenedWithNoRowChosen_LeavesTheProductSynchAsItIs()
        {
            Entity shop = NewShop("小店", 1, "seller1");
            SynchDataController controller = new SynchDataController();
            controller.OpenSynchDownload(shop, (int)ContentTypeEnum.Product, 0);

            // A different content type with id 0 adds a second sync; the product sync stays open
            // beside it.
            Assert.Null(controller.OpenSynchDownload(shop, (int)ContentTypeEnum.OrderInfo, 0));

            Assert.Equal(new[] { 1, 2 }, controller.GetShopSynchDataByShopId(shop.GetInt("id"), 1).Rows.Cast<DataRow>().Select(r => (int)r["contentType"]));
            // Sorted because the server's return order is not relied on.
            Assert.Equal(new[] { 1, 2 }, Server.Load("taobao", "synch").Select(o => (int)o["contentType"]).OrderBy(t => t));
        }

        [Fact]
        public void SynchDownload_AmazonSendsTheKeys_AndFailuresComeBackAsText()
        {
            Entity shop = NewShop("亚马逊店", 5, "seller5");
            SynchDataController controller = new SynchDataController();
            // The Amazon variant sends the shop's SellerId and AwsSecret to the platform.
            Assert.Null(controller.OpenSynchDownloadAmazon(shop, (int)ContentTypeEnum.OrderInfo, 0));
            JObject remote = Server.Load("amazon", "synch").Single();
            Assert.Equal("A1", (string)remote["SellerId"]);
            Assert.Equal("w", (string)remote["AwsSecret"]);

            // An unknown id returns an error text instead of throwing.
            Assert.Equal("同步记录不存在", controller.CloseSynchDownload(999));
            // Once the server is disposed, an open attempt returns text starting with the failure
            // prefix rather than an exception.
            Server.Dispose();
            Assert.StartsWith("开启同步下载失败：", controller.OpenSynchDownload(shop, (int)ContentTypeEnum.Product, 0));
        }

        [Fact]
        public void UpdateSynchState_ADroppedSynchExpires_AndExpiredRecordsAreDeleted()
        {
            Entity shop = NewShop("小店", 1, "seller1");
            int shopId = shop.GetInt("id");
            SynchDataController controller = new SynchDataController();
            controller.OpenSynchDownload(shop, (int)ContentTypeEnum.Product, 0);
            controller.OpenSynchDownload(shop, (int)ContentTypeEnum.OrderInfo, 0);
            PlatformApi.Delete("Taobao", "synch", (string)Server.Load("taobao", "synch").First()["id"]);

            controller.UpdateSynchState();

            // State 2 holds the syncs that were dropped on the platform.
            DataTable expired = controller.GetShopSynchDataByShopId(shopId, 2);
            Assert.Equal((int)ContentTypeEnum.Product, expired.Rows.Cast<DataRow>().Single()["contentType"]);
            // The content type here does not match the expired row, so the row is kept; the call
            // with Product below removes it.
            controller.DeleteExpiredData(new List<int> { (int)expired.Rows[0]["id"] }, shopId, (int)ContentTypeEnum.OrderInfo);
            Assert.Single(controller.GetShopSynchDataByShopId(shopId, 2).Rows);
            controller.DeleteExpiredData(new List<int> { (int)expired.Rows[0]["id"] }, shopId, (int)ContentTypeEnum.Product);
            Assert.Empty(controller.GetShopSynchDataByShopId(shopId, 2).Rows);
            // The order sync stays open because its remote record still exists.
            Assert.Single(controller.GetShopSynchDataByShopId(shopId, 1).Rows);
        }

        [Fact]
        public void SynchDeleteData_ListedAndConfirmedOnThePlatform()
        {
            Entity shop = NewShop("小店", 1, "seller1");
            // Two pending remote deletions for the same account, one per content type.
            PlatformApi.Post("Taobao", "synchDelete", new { account = "seller1", contentType = 1, state = 0, dataKey = "1001", name = "旧商品" });
            PlatformApi.Post("Taobao", "synchDelete", new { account = "seller1", contentType = 2, state = 0, dataKey = "T9" });
            SynchDataController controller = new SynchDataController();

            Assert.Equal("1001", controller.GetSynchDeleteData(shop.GetInt("id"), 1).Rows.Cast<DataRow>().Single()["dataKey"]);
            // Returns the number of records confirmed (1); afterwards that content type has
            // nothing pending, while type 2 is untouched.
            Assert.Equal(1, controller.SetSynchDeleteOK(shop.GetInt("id"), 1));
            Assert.Empty(controller.GetSynchDeleteData(shop.GetInt("id"), 1).Rows);
            Assert.Single(controller.GetSynchDeleteData(shop.GetInt("id"), 2).Rows);
        }

        /// <summary>
        /// Keeps only the progress maximum and the closing message; the other setters discard their
        /// values.
        /// </summary>
        private class MoveView : IDataMoveView
        {
            public int ProgressBarMaximum { get; set; }
            public int ProgressPersenter { set { } }
            public string ProgressMsg { set { } }
            public string Closed;
            public void DoMoveData() { }
            public void CloseForm(string msg) { Closed = msg; }
        }

        [Fact]
        public void DataMove_CopiesTheOldStoresTables_StampsTheUser_AndDeletesTheOldFile()
        {
            string oldFile = Path.Combine(Dir, "old.mdb");
            IDbHelper old = DbHelperFactory.GetDbHelper(DbTypeEnum.Access, oldFile);
            // The old `sys_shop` has an extra column, `gone`, and sits beside a table the new
            // database lacks and an error table.
            old.ExecuteNonQuery("create table sys_shop (id integer primary key autoincrement, name nvarchar(100), sysId int, isDelete int, sszgUserName nvarchar(100), gone int)");
            old.ExecuteNonQuery("insert into sys_shop (id, name, sysId, isDelete, sszgUserName) values (7, '旧店', 1, 0, 'someone')");
            old.ExecuteNonQuery("create table old_only (id int)");
            old.ExecuteNonQuery("create table sys_errinfo (id int)");
            // Points the Access configuration at the old file so the presenter reads it.
            AppConfig.SetConfig("AppConfig", "Database", "Access", oldFile);
            MoveView view = new MoveView();
            DataMovePresenter presenter = new DataMovePresenter(view);

            // Load, DoWork, then RunWorkerCompleted, the same order a form's BackgroundWorker
            // follows.
            presenter.View_Load(null, null);
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            presenter.backgroundWorker1_DoWork(worker, new DoWorkEventArgs(worker));
            presenter.backgroundWorker1_RunWorkerCompleted(worker, new RunWorkerCompletedEventArgs(null, null, false));

            // Three tables were created in the old file, and the expected progress maximum is 3.
            Assert.Equal(3, view.ProgressBarMaximum);
            Assert.Equal("数据迁移已完成", view.Closed);
            Assert.False(File.Exists(oldFile));
            Entity shop = new Entity("sys_shop").FindByKey(7);
            Assert.Equal("旧店", shop.GetString("name"));
            // The owner copied from the old file is replaced by the current user.
            Assert.Equal("tester", shop.GetString("sszgUserName"));
            // The next insert receives id 8, so the id sequence continues after the copied id 7.
            Assert.Equal(8, new Entity("sys_shop") { ["name"] = "新店" }.Insert());
        }

        /// <summary>
        /// Has no members of its own; `OnUpdate` is called directly.
        /// </summary>
        private class UpdateView : IDataUpdateView
        {
        }

        [Fact]
        public void DataUpdate_GivesOwnerlessRowsTheUser_OncePerVersion()
        {
            Directory.CreateDirectory(Path.Combine(AppConfig.CurrentDomainDirectory, "Update"));
            // the path as the presenter builds it, with or without MONO_IOMAP
            string file = AppConfig.CurrentDomainDirectory + "Update\\updateConfig.xml";
            File.WriteAllText(file, "<updateConfig><lastVer>1.51.04</lastVer></updateConfig>");
            // This shop row has no `sszgUserName`.
            DbUtil.ExecuteSql("insert into sys_shop (name, sysId, isDelete) values ('旧店', 1, 0)");
            try
            {
                new DataUpdatePresenter(new UpdateView()).OnUpdate();
                Assert.Equal("tester", DbUtil.GetStringBySql("select sszgUserName from sys_shop"));

                DbUtil.ExecuteSql("insert into sys_shop (name, sysId, isDelete) values ('另一店', 1, 0)");
                // The second run has the same lastVer, so the shop added in between keeps a null
                // owner.
                new DataUpdatePresenter(new UpdateView()).OnUpdate();
                Assert.Equal(1, DbUtil.GetIntBySql("select count(*) from sys_shop where sszgUserName is null"));

                // A newer version run by another user; the test then expects a single
                // `sys_dataUpdateInfo` row.
                File.WriteAllText(file, "<updateConfig><lastVer>1.52.01</lastVer></updateConfig>");
                LoginOnLineAs("other");
                new DataUpdatePresenter(new UpdateView()).OnUpdate();
                Assert.Equal(1, DbUtil.GetIntBySql("select count(*) from sys_dataUpdateInfo"));
            }
            finally
            {
                // Removes the config file even when an assertion fails.
                File.Delete(file);
            }
        }

        /// <summary>
        /// Sets the static current user, which stays in place for whatever code runs later in the
        /// same process.
        /// </summary>
        private static void LoginOnLineAs(string userName)
        {
            NetShop.OperateUtil.LoginOnLine.CurLoginUser = new LoginUser { UserName = userName };
        }
    }
}
