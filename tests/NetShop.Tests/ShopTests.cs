/*
 * Tests ShopController and related controllers on the test database. Shops are saved, renamed and
 * deleted under name checks, and the single local picture-library shop is covered. The tests also
 * cover per-shop default values, the address library and per-shop lookup tables. Further tests
 * cover the download tasks and per-platform auto-download list after a new shop, API key
 * registration on the platform service, and Tmall brand and product downloads.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShopClientPresenter;
using NetShopEngine;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NetShop.Tests
{
    public class ShopTests : TestBase
    {
        private static int NewShop(string name, int sysId = 1, string account = null)
        {
            // The account stays null unless one is given.
            return SaveShop(new ShopDTO { Name = name, SysId = sysId, UserName = account });
        }

        [Fact]
        public void SaveShop_ReadBack_Rename_Delete()
        {
            ShopController controller = new ShopController();
            int shopId = NewShop("小店", 2, "seller1");

            ShopDTO dto = controller.OnGetShopInfo(shopId);
            Assert.Equal("seller1", dto.UserName);
            Assert.Equal(2, dto.SysId);
            dto.Name = "大店";
            string error;
            // OnUpdateShop reports failure only through error, so null means the change was saved.
            controller.OnUpdateShop(dto, out error);
            Assert.Null(error);
            Assert.Equal("大店", new MainPresenter(null).GetUserShops().Single().GetString("name"));

            // After deletion the shop leaves the user's list and the Load output, while sysInfo
            // still lists the platforms.
            controller.DelShop(shopId);
            Assert.Empty(new MainPresenter(null).GetUserShops());
            DataTable sysInfo, shops;
            controller.Load(out sysInfo, out shops);
            Assert.Equal(0, shops.Rows.Count);
            Assert.True(sysInfo.Rows.Count > 0);
        }

        [Fact]
        public void SaveShop_EmptyOrTakenName_IsRefused_AndADeletedShopFreesItsName()
        {
            ShopController controller = new ShopController();
            string error;
            int shopId;
            // A name of only spaces is refused as empty.
            controller.SaveShop(new ShopDTO { Name = " ", SysId = 1 }, out error, out shopId);
            Assert.Equal("店铺名称不能为空", error);

            int first = NewShop("小店");
            Assert.True(controller.CheckShopNameIsExists("小店"));
            // Names are compared after trimming and across platforms, so "小店 " on platform 2
            // clashes with 小店 on platform 1.
            controller.SaveShop(new ShopDTO { Name = "小店 ", SysId = 2 }, out error, out shopId);
            Assert.Equal("店铺名称已存在", error);
            int second = NewShop("二店");
            ShopDTO dto = controller.OnGetShopInfo(second);
            dto.Name = "小店";
            // Renaming a shop into a name that is already taken is refused in the same way.
            controller.OnUpdateShop(dto, out error);
            Assert.Equal("店铺名称已存在", error);

            // Deleting the first shop frees its name, so the same rename then passes.
            controller.DelShop(first);
            Assert.False(controller.CheckShopNameIsExists("小店"));
            controller.OnUpdateShop(dto, out error);
            Assert.Null(error);
        }

        [Fact]
        public void CreatLocalNetShop_MakesOneLocalShop_ListedOnlyWithTheLocalShop()
        {
            ShopController controller = new ShopController();
            // The first call creates the local shop even from an empty DTO. A second call returns
            // false whatever name is given.
            Assert.True(controller.CreatLocalNetShop(new ShopDTO()));
            Assert.False(controller.CreatLocalNetShop(new ShopDTO { Name = "另一个" }));

            DataTable sysInfo, shops;
            controller.LoadAllShopContainsLocalShop(out sysInfo, out shops);
            // The local shop is named 本地图片库. It appears only in LoadAllShopContainsLocalShop, not
            // in GetShopList.
            Assert.Equal("本地图片库", shops.Rows.Cast<DataRow>().Single()["name"]);
            Assert.Empty(controller.GetShopList());
        }

        [Fact]
        public void ShopDefaultValue_SavedAndReadBack()
        {
            ShopController controller = new ShopController();
            int shopId = NewShop("小店");
            // Null is expected before any defaults are saved.
            Assert.Null(controller.OnLoadShopDefaultValue(shopId));

            controller.OnSaveShopDefaultValue(new ShopDefaultValueDTO { ShopId = shopId, province = "浙江省", city = "杭州市", shipWay = 2, shipSlow = 5.5m, useShipTpl = "false" });
            // The second save replaces the first rather than adding a row, as the read-back shows.
            controller.OnSaveShopDefaultValue(new ShopDefaultValueDTO { ShopId = shopId, province = "上海", city = "上海市", shipWay = 2, shipSlow = 6m, useShipTpl = "false" });

            ShopDefaultValueDTO dto = controller.OnLoadShopDefaultValue(shopId);
            Assert.Equal("上海市", dto.city);
            Assert.Equal(6m, dto.shipSlow);
            // Fields not given read back as null.
            Assert.Null(dto.shipFast);
            Assert.Null(dto.shipTplId);
        }

        [Fact]
        public void AddressLibrary_AddressSaved_Marked_AndDeleted()
        {
            int shopId = NewShop("小店", 2);
            AddAddressController addController = new AddAddressController();
            // GetSysId takes the shop id as a string and returns the shop's platform, 2.
            Assert.Equal(2, addController.GetSysId(shopId.ToString()));
            addController.Save(new DeliveryAddressDTO { ShopId = shopId, AddressType = DeliveryAddressDTO.Return, Contact = "张三", Province = "浙江省", City = "杭州市", StreetAddress = "文三路1号" });
            addController.Save(new DeliveryAddressDTO { ShopId = shopId, AddressType = DeliveryAddressDTO.Delivery, Contact = "李四" });

            ShopController controller = new ShopController();
            DataTable districts;
            // Lists the shop's addresses for platform 2 in insertion order and fills districts
            // through the out table.
            DataTable addresses = controller.GetDeliveryAddress(shopId, 2, out districts);
            Assert.Equal(new[] { "张三", "李四" }, addresses.Rows.Cast<DataRow>().Select(r => (string)r["contact"]));
            Assert.Contains(districts.Rows.Cast<DataRow>(), r => (string)r["district"] == "杭州市");

            string ids = addresses.Rows[0]["id"] + ",x";
            // Of "id,x" only the valid id is set as default, and the x part does not make the call
            // fail.
            controller.UpdateDeliveryAddress(ids, true);
            controller.DeleteDeliverAddress(addresses.Rows[1]["id"].ToString());
            addresses = controller.GetDeliveryAddress(shopId, 2, out districts);
            Assert.Equal(1, addresses.Rows[0]["isDefault"]);
            Assert.Equal(1, addresses.Rows.Count);
        }

        [Fact]
        public void ShopFormLookups_GiveTheRowsOfTheShopOnly()
        {
            int shopId = NewShop("小店");
            // Each table gets one row for the shop and one for shopId+1. Every lookup below must
            // return only the shop's own row.
            foreach (string table in new[] { "sys_shipTpl", "sys_afterSaleTpl", "sys_precedence", "sys_wareHouse" })
            {
                foreach (int id in new[] { shopId, shopId + 1 })
                {
                    Insert(table, "shopId", id, "name", table + id);
                }
            }
            ShopController controller = new ShopController();
            Assert.Equal("sys_shipTpl" + shopId, controller.OnGetShipTpl(shopId).Rows.Cast<DataRow>().Single()["name"]);
            Assert.Equal("sys_afterSaleTpl" + shopId, controller.OnGetAfterSaleTemplate(shopId).Rows.Cast<DataRow>().Single()["name"]);
            Assert.Equal("sys_precedence" + shopId, controller.OnGetPrecedence(shopId).Rows.Cast<DataRow>().Single()["name"]);
            Assert.Equal("sys_wareHouse" + shopId, controller.OnGetWareHouse(shopId).Rows.Cast<DataRow>().Single()["name"]);
        }

        [Fact]
        public void CreateDownloadTaskAfterNewShop_QueuesTasks_AndAddsTheShopToTheAutoDownloadList()
        {
            ShopController controller = new ShopController();
            int first = NewShop("一店");
            int second = NewShop("二店");
            // The taobao auto-download list starts with only the first shop.
            controller.SetUserConfig("taobao", "AutoDownloadOrder", "Shops", first.ToString());

            // With all three flags set, Product and OrderInfo download tasks are queued in that
            // order, and the new shop is added to the end of the list.
            controller.CreateDownloadTaskAfterNewShop(second, 1, true, true, true);

            Assert.Equal(new[] { (int)ContentTypeEnum.Product, (int)ContentTypeEnum.OrderInfo },
                DbUtil.FindDtBySql("select contentType from sys_downloadTask where shopId={0} order by id", second).Rows.Cast<DataRow>().Select(r => (int)r[0]));
            Assert.Equal(first + "," + second, controller.GetUserConfig("taobao", "AutoDownloadOrder", "Shops"));
        }

        [Fact]
        public void CreateDownloadTaskAfterNewShop_AllShopsExpand_AndAnOffSwitchRestartsTheList()
        {
            ShopController controller = new ShopController();
            int first = NewShop("一店", 2);
            int second = NewShop("二店", 2);
            int third = NewShop("三店", 2);
            // "-1" is expanded into the platform's shops. Here the result is first and second
            // only, and the new shop is left out when the last flag is false.
            controller.SetUserConfig("paipai", "AutoDownloadOrder", "Shops", "-1");

            controller.CreateDownloadTaskAfterNewShop(third, 2, false, false, false);
            Assert.Equal(first + "," + second, controller.GetUserConfig("paipai", "AutoDownloadOrder", "Shops"));
            Assert.Equal(0, DbUtil.GetIntBySql("select count(*) from sys_downloadTask"));

            controller.SetUserConfig("paipai", "AutoDownloadOrder", "AutoDownload", "false");
            // With AutoDownload switched off and the last flag true, the list restarts with only
            // the new shop, and AutoDownload is set back to true.
            controller.CreateDownloadTaskAfterNewShop(third, 2, false, false, true);
            Assert.Equal(third.ToString(), controller.GetUserConfig("paipai", "AutoDownloadOrder", "Shops"));
            Assert.Equal("true", controller.GetUserConfig("paipai", "AutoDownloadOrder", "AutoDownload"));
        }

        [Fact]
        public void AutoGetTaobaoApi_RegistersTheApplication_AndGivesItsKeys()
        {
            // Registers an application named after the account plus 管理系统 under sort 50018644 on
            // the platform service. The test expects the app's key and secret back, with no
            // Remark.
            ShopDTO dto = new ShopController().AutoGetTaobaoApi("seller1");

            JObject app = Server.Load("taobao", "apps").Single();
            Assert.Null(dto.Remark);
            Assert.Equal((string)app["appKey"], dto.AppKey);
            Assert.Equal((string)app["appSecret"], dto.AppSecret);
            Assert.Equal("seller1管理系统", (string)app["AppName"]);
            Assert.Equal("50018644", (string)app["AppSecSort"]);
        }

        [Fact]
        public void AutoGetApi_AmazonGivesTheThirdKey_AndARefusalEndsInTheRemark()
        {
            // The Amazon call returns the fixed shop name 亚马逊中国 and the awsSecret of the
            // registered app.
            ShopDTO amazon = new ShopController().AutoGetAmazonApi("seller1");
            Assert.Equal("亚马逊中国", amazon.Name);
            Assert.Equal((string)Server.Load("amazon", "apps").Single()["awsSecret"], amazon.AwsSecret);

            // An empty account gives no keys. The failure text is put in Remark after the prefix
            // 自动获取淘宝接口失败.
            ShopDTO refused = new ShopController().AutoGetTaobaoApi("");
            Assert.Null(refused.AppKey);
            Assert.Equal("自动获取淘宝接口失败网店账号不能为空", refused.Remark);
        }

        [Fact]
        public void DoanloadBrandAndProduct_KeepTheShopsTmallData()
        {
            int shopId = NewShop("天猫店", 1, "tmall1");
            PlatformApi.Post("Taobao", "tmallBrands", new { account = "tmall1", code = "b1", name = "品牌一" });
            PlatformApi.Post("Taobao", "tmallBrands", new { account = "other", code = "b2", name = "品牌二" });
            PlatformApi.Post("Taobao", "tmallProducts", new { account = "tmall1", code = "p1", name = "产品一", brandCode = "b1" });

            // The brand download runs twice, and group_concat must still give only 品牌一. A repeat
            // therefore adds no duplicate, and the other account's brand is excluded.
            foreach (string code in new[] { "DoanloadBrand", "DoanloadProduct", "DoanloadBrand" })
            {
                NetShop.Common.ExcResult r = Run(new ShopController(), code, shopId);
                Assert.True(r.ExcSuc);
                Assert.Equal(true, r.ResultList.Single());
            }

            Assert.Equal("品牌一", DbUtil.GetStringBySql("select group_concat(name) from sys_tmallBrand where shopId={0}", shopId));
            // The Tmall product keeps the brand code it was downloaded with.
            Assert.Equal("b1", DbUtil.GetStringBySql("select brandCode from sys_tmallProduct where shopId={0}", shopId));
        }
    }
}
