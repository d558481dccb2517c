/*
 * Checks the settings controllers against the test database. The areas covered are roles and
 * passwords bound to the current login user, and saved grid column order with its use in the main
 * shop grid. The tests also cover task counts, category and ship-way lookups, registry reads,
 * browser favorites, and the download tasks queued when the browser closes. Each test seeds its
 * own rows and reads them back through the same controller or another one.
 */
using System;
using System.Data;
using System.Linq;
using DataUtil;
using Microsoft.Win32;
using NetShop.Client;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using NetShop.OperateUtil;
using NetShopEngine;
using Xunit;

namespace NetShop.Tests
{
    public class SettingsTests : TestBase
    {
        [Fact]
        public void Role_SavedWithItsFunctions_PasswordChecked_AndDeleted()
        {
            RoleController controller = new RoleController();
            // Save only stages the role. GetRoles stays empty until SaveData writes it, and
            // SaveData reports true.
            controller.Save("客服", "pw1", "1,3");
            Assert.Empty(controller.GetRoles().Rows);
            Assert.True(controller.SaveData());

            Assert.True(controller.isSucPwd("客服", "pw1"));
            Assert.False(controller.isSucPwd("客服", "pw2"));
            Assert.Equal("1,3", controller.GetRoleEnt("客服").GetString("functionIds"));
            // The test database is expected to offer six functions to pick from.
            Assert.Equal(6, controller.GetFunctions().Rows.Count);

            // Saving an existing role without function ids changes only its password. The earlier
            // "1,3" is kept.
            controller.Save("客服", "pw2");
            controller.SaveData();
            Assert.True(controller.isSucPwd("客服", "pw2"));
            Assert.Equal("1,3", controller.GetRoleEnt("客服").GetString("functionIds"));
            // DelRole takes the row id that GetRoles returns, not the role name.
            controller.DelRole((int)controller.GetRoles().Rows[0]["id"]);
            Assert.Null(controller.GetRoleEnt("客服"));
        }

        [Fact]
        public void RoleNameIsNew_FalseForAnExistingRoleOfTheUser()
        {
            RoleController controller = new RoleController();
            controller.Save("仓库", "pw");
            controller.SaveData();

            Assert.False(controller.RoleNameIsNew("仓库"));
            Assert.True(controller.RoleNameIsNew("财务"));
            // Roles belong to the login user. After switching CurLoginUser, 仓库 counts as a new
            // name, and the first user's password no longer matches.
            LoginOnLine.CurLoginUser = new LoginUser { UserName = "other" };
            Assert.True(new RoleController().RoleNameIsNew("仓库"));
            Assert.False(new RoleController().isSucPwd("仓库", "pw"));
        }

        [Fact]
        public void ColumnOrder_SavedAndReadBack()
        {
            SetColunmSortController controller = new SetColunmSortController();
            DataTable all, selected;
            // OnLoad fills both out tables: every column of the grid, and the saved selection.
            // gridShops on MainForm has three columns.
            controller.OnLoad("gridShops", "MainForm", out all, out selected);
            Assert.Equal(3, all.Rows.Count);

            // OnSave gives null on success and stores the chosen column names, in the given order,
            // for the gridViewId taken from the full list.
            Assert.Null(controller.OnSave(new[] { "平台", "编号" }, (int)all.Rows[0]["gridViewId"]));

            controller.OnLoad("gridShops", "MainForm", out all, out selected);
            Assert.Equal(new[] { "平台", "编号" }, selected.Rows.Cast<DataRow>().Select(r => (string)r["columnName"]));
            // Saving a selection leaves the full column list unchanged.
            Assert.Equal(3, all.Rows.Count);
        }

        [Fact]
        public void MainWindowShops_TakeTheSavedColumns_AndThePlatformsName()
        {
            NewShop(5, "亚马逊店");
            SetColunmSortController controller = new SetColunmSortController();
            DataTable all, selected;
            controller.OnLoad("gridShops", "MainForm", out all, out selected);
            controller.OnSave(new[] { "平台", "店铺" }, (int)all.Rows[0]["gridViewId"]);

            // GetShopTable builds only the saved columns in their saved order. The 平台 column shows
            // the platform's name for sysId 5 (亚马逊) instead of its id.
            DataTable shops = new MainPresenter(null).GetShopTable();
            Assert.Equal(new[] { "平台", "店铺" }, shops.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "亚马逊", "亚马逊店" }, shops.Rows[0].ItemArray);
        }

        [Fact]
        public void DataInfo_CountsTheTasksOfTheUsersShops()
        {
            int shopId = SaveShop(new ShopDTO { Name = "小店", SysId = 1 });
            // This queues the two download tasks counted below. The upload count includes only the
            // task of the user's own shop, so the row for shopId+1 is left out.
            new ShopController().CreateDownloadTaskAfterNewShop(shopId, 1, true, true, false);
            Insert("sys_uploadTaskDetail", "shopId", shopId);
            Insert("sys_uploadTaskDetail", "shopId", shopId + 1);

            DataInfoController controller = new DataInfoController();
            DataInfoDTO info = controller.GetDownAndUploadInfo();
            Assert.Equal(2, info.DownloadTaskCount);
            Assert.Equal(1, info.UploadTaskCount);
            Assert.Equal("小店", controller.GetShopDt().Rows[0]["name"]);
        }

        [Fact]
        public void Lookups_CategoriesByKeyword_AndShipWayValues()
        {
            foreach (string name in new[] { "女装", "男装", "女鞋" })
            {
                Insert("sys_sysSort", "sysId", 1, "name", name);
            }
            // Matches the keyword inside the name within one platform: "女" picks 女装 and 女鞋 but not
            // 男装. Platform 2 has no categories, so an empty keyword there gives no rows.
            Assert.Equal(new[] { "女装", "女鞋" }, new ClearHistoryCategorysController().GetSysSortInfo(1, "女").Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            Assert.Empty(new ClearHistoryCategorysController().GetSysSortInfo(2, "").Rows);

            // Platform 2 with the key yflx is expected to give the values "1" and "2".
            DataTable ways = new CheckProductController().GetShipWayValue(2, "yflx");
            Assert.Equal(new[] { "1", "2" }, ways.Rows.Cast<DataRow>().Select(r => (string)r["value"]));
        }

        [Fact]
        public void GetRegValue_ReadsAValueByItsFullPath_AndRefusesAnUnknownRoot()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\NetShopTest"))
            {
                key.SetValue("Max", 10);
            }
            CheckBaseController controller = new CheckBaseController();
            // The path may begin and end with a backslash and starts with the root hive name. The
            // stored value 10 comes back.
            Assert.Equal(10, controller.GetRegValue(@"\HKEY_CURRENT_USER\Software\NetShopTest\", "Max"));
            // A value name that is not there gives null rather than throwing.
            Assert.Null(controller.GetRegValue(@"HKEY_CURRENT_USER\Software\NetShopTest", "Min"));
            // A root name that is not known throws an Exception with the message 找不到路径!.
            Assert.Equal("找不到路径!", Assert.Throws<Exception>(() => controller.GetRegValue(@"HKEY_NOWHERE\Software", "Max")).Message);
            // Removes the test key so the test leaves nothing behind in the current user's
            // registry.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\NetShopTest");
        }

        [Fact]
        public void Favorites_AddedChangedListedAndDeleted()
        {
            WebBrowserFavoriteController controller = new WebBrowserFavoriteController();
            // AddFavorite returns the stored entity. It can be changed and then passed to
            // UpdateFavorite, which reports true.
            Entity favorite = controller.AddFavorite("淘宝", "http://www.taobao.example/", "");
            controller.AddFavorite("拍拍", "http://www.paipai.example/", "");

            favorite["url"] = "http://taobao.example/";
            Assert.True(controller.UpdateFavorite(favorite));
            // Favorites are listed in the order they were added, with the changed url in place.
            Assert.Equal(new[] { "http://taobao.example/", "http://www.paipai.example/" }, controller.GetFavorites().Select(f => f.GetString("url")));

            controller.DeleteFavorite(favorite);
            // Passing null to DeleteFavorite does nothing and does not throw.
            controller.DeleteFavorite(null);
            Assert.Equal("拍拍", controller.GetFavorites().Single().GetString("name"));
        }

        /// <summary>
        /// The view has no members to record, because the presenter is only used here for
        /// OnFormClosing.
        /// </summary>
        private class BrowserView : IWebBrowserNavigatorView
        {
        }

        [Fact]
        public void BrowserClosing_QueuesTheChosenDownloads()
        {
            int shopId = SaveShop(new ShopDTO { Name = "小店", SysId = 1 });
            WebBrowserNavigatorPresenter presenter = new WebBrowserNavigatorPresenter(new BrowserView());
            // Without a ShopId nothing is queued. The count below shows that only the second call
            // added a task.
            presenter.OnFormClosing(new WebBrowserNavigatorDTO { DownloadOrder = true });
            presenter.OnFormClosing(new WebBrowserNavigatorDTO { ShopId = shopId, DownloadOrder = true });

            // DownloadOrder=true queues an OrderInfo download task for that shop.
            Assert.Equal((int)ContentTypeEnum.OrderInfo, DbUtil.GetIntBySql("select contentType from sys_downloadTask where shopId={0}", shopId));
            Assert.Equal(1, DbUtil.GetIntBySql("select count(*) from sys_downloadTask"));
        }
    }
}
