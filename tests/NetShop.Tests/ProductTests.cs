/*
 * Exercises the shared product controllers against the database: creating, listing and filtering
 * products, putting them on sale, shop categories, the recycle bin, pasting into other shops,
 * renaming, templates and cached category pages. Online changes are checked through the
 * sp_listOperation rows the controllers leave for upload, and photo space pictures through
 * PlatformApi. Controller actions named by string go through Run; for the batch actions,
 * ResultList[0] is the count of ids that failed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopEngine;
using Xunit;

namespace NetShop.Tests
{
    public class ProductTests : ProductTestBase
    {
        /// <summary>
        /// Runs a count query with its {0}, {1} placeholders filled from args.
        /// </summary>
        private static int Count(string sql, params object[] args)
        {
            return DbUtil.GetIntBySql(sql, args);
        }

        [Fact]
        public void Insert_NewProduct_IsSavedWithDescriptionCategoriesAndAnUploadRecord()
        {
            int shopId = NewShop(1, "淘宝店");
            int sortId = NewShopSort(shopId, "上衣");

            int id = NewProduct(shopId, "T恤", "A1", "<p>棉</p>", new Dictionary<int, string> { { sortId, "上衣" } });

            Entity item = new ProductDetailController().GetPrdOrTmpInfo(false, id);
            Assert.Equal("T恤", item.GetString("name"));
            // sysId 1 is taken from the shop, since the item gets only shopId.
            Assert.Equal(1, item.GetInt("sysId"));
            Assert.Equal(sortId.ToString(), item.GetString("shopSortIds"));
            Assert.Equal("<p>棉</p>", new ProductDetailController().GetContent(false, id));
            // Saving a new product leaves one Add operation waiting for upload, with isUpload=0.
            Assert.Equal((int)ListOperationEnum.Add, DbUtil.GetIntBySql("select operationType from sp_listOperation where itemId={0} and isUpload=0", id));
        }

        [Fact]
        public void Operations_TemplatesAndLocalProductsAreNotRecorded_ARepeatedChangeIsRecordedOnce()
        {
            // The shop made with 0 is local: neither the Add from NewProduct nor the Edit below is
            // recorded for its product.
            int localShop = NewShop(0, "本地");
            int shopId = NewShop(1, "淘宝店");
            int local = NewProduct(localShop, "本地货");
            int id = NewProduct(shopId, "网店货");
            ProductBaseController controller = new ProductBaseController();

            controller.SaveItemOperation(DbHelperFactory.GetDbHelper(), id, ListOperationEnum.Edit);
            // The second identical Edit adds no row, so the count below is 1.
            controller.SaveItemOperation(DbHelperFactory.GetDbHelper(), id, ListOperationEnum.Edit);
            controller.SaveItemOperation(DbHelperFactory.GetDbHelper(), local, ListOperationEnum.Edit);

            Assert.Equal(0, Count("select count(*) from sp_listOperation where itemId={0}", local));
            Assert.Equal(1, Count("select count(*) from sp_listOperation where itemId={0} and operationType={1}", id, (int)ListOperationEnum.Edit));
        }

        [Fact]
        public void GetPrdInfo_ListsTheShopsProductsOnPages()
        {
            int shopId = NewShop(1, "淘宝店");
            int other = NewShop(1, "另一店");
            for (int i = 1; i <= 5; i++) NewProduct(shopId, "商品" + i);
            NewProduct(other, "商品9");
            // PageIndex starts at 1: with 5 products and 2 per page there are 3 pages, and page 3
            // holds a single row.
            ProductListQuery query = new ProductListQuery { ShopId = shopId, PageSize = 2, PageIndex = 3 };

            NetShop.Common.ExcResult r = Run(new ProductListController(), "GetPrdInfo", query);

            DataTable page = (DataTable)r.ResultList[0];
            // The other shop's product is not counted in TotalCount.
            Assert.Equal(5, query.TotalCount);
            Assert.Equal(3, query.PageCount);
            // Page 3 holds 商品1, the first product made, so the list puts it last.
            Assert.Equal("商品1", Assert.Single(page.Rows.Cast<DataRow>())["name"]);
        }

        [Fact]
        public void GetPrdInfo_FiltersByNodeCategoryAndName()
        {
            int shopId = NewShop(1, "淘宝店");
            int sortId = NewShopSort(shopId, "裤子");
            // The product carries two category ids, one of which names no sort; the ShopSortId
            // filter still finds it by the real one.
            NewProduct(shopId, "长裤", shopSorts: new Dictionary<int, string> { { sortId + 10, "别的" }, { sortId, "裤子" } });
            NewProduct(shopId, "长裙");
            int onSale = NewProduct(shopId, "短裤");
            ProductListController controller = new ProductListController();
            // Only 短裤 is put on sale, so the OnSale node shows it alone.
            Run(controller, "EnlistItem", new List<int> { onSale }, ListOperationEnum.OnSale);

            Func<ProductListQuery, string[]> names = q => ((DataTable)Run(new ProductListController(), "GetPrdInfo", q).ResultList[0]).Rows.Cast<DataRow>().Select(r => (string)r["name"]).ToArray();

            Assert.Equal(new[] { "长裤" }, names(new ProductListQuery { ShopId = shopId, ShopSortId = sortId }));
            Assert.Equal(new[] { "短裤" }, names(new ProductListQuery { ShopId = shopId, NodeState = NodeProductStateEnum.OnSale }));
            // The name filter matches a substring; 长裙 comes before 长裤 because it was made later.
            Assert.Equal(new[] { "长裙", "长裤" }, names(new ProductListQuery { ShopId = shopId, Name = "长" }));
            // Nothing has been deleted, so the bin node is empty.
            Assert.Empty(names(new ProductListQuery { ShopId = shopId, NodeState = NodeProductStateEnum.OnRecycleBin }));
        }

        [Fact]
        public void EnlistItem_PutsOnSaleAndRecordsTheOperation()
        {
            int shopId = NewShop(1, "淘宝店");
            int id = NewProduct(shopId, "T恤");

            // Id 999 does not exist, so one of the two fails and ResultList[0] is 1.
            NetShop.Common.ExcResult r = Run(new ProductListController(), "EnlistItem", new List<int> { id, 999 }, ListOperationEnum.OnSale);

            Assert.Equal(1, r.ResultList[0]);
            Assert.Equal((int)ProductStateEnum.出售中, new ProductListController().GetItem(id).GetInt("state"));
            // Exactly one OnSale operation is recorded for upload.
            Assert.Equal(1, Count("select count(*) from sp_listOperation where itemId={0} and operationType={1}", id, (int)ListOperationEnum.OnSale));
        }

        [Fact]
        public void SaveItemSort_ReplacesOrAddsTheShopCategories()
        {
            int shopId = NewShop(1, "淘宝店");
            int a = NewShopSort(shopId, "A"), b = NewShopSort(shopId, "B");
            int id = NewProduct(shopId, "T恤", shopSorts: new Dictionary<int, string> { { a, "A" } });
            // A product of another shop cannot take this shop's categories, which makes it the one
            // failure in the add below.
            int foreign = NewProduct(NewShop(1, "别店"), "外店货");

            NetShop.Common.ExcResult add = Run(new ProductListController(), "SaveItemSort", "add", new List<int> { id, foreign }, shopId, new Dictionary<int, string> { { b, "B" } });
            Entity item = new ProductListController().GetItem(id);
            Assert.Equal(1, add.ResultList[0]);
            // Adding appends: the ids become a,b and the names A,B, in the same order.
            Assert.Equal(a + "," + b, item.GetString("shopSortIds"));
            Assert.Equal("A,B", item.GetString("shopSortNames"));

            // A replace list that includes the -1 entry leaves the product with no category ids,
            // even though b is also listed.
            Run(new ProductListController(), "SaveItemSort", "replace", new List<int> { id }, shopId, new Dictionary<int, string> { { -1, "" }, { b, "B" } });
            Assert.Null(new ProductListController().GetItem(id).GetString("shopSortIds"));
        }

        [Fact]
        public void RecycleBin_DeleteRestoreAndPurge()
        {
            int shopId = NewShop(1, "淘宝店");
            int id = NewProduct(shopId, "T恤");
            ProductListController controller = new ProductListController();

            // Deleting from the All node only moves the product to the bin by setting isDelete to
            // 1.
            Run(controller, "DelItemInfo", new List<int> { id }, "0", NodeProductStateEnum.All, false);
            Assert.Equal(1, controller.GetItem(id).GetInt("isDelete"));

            Run(controller, "RecItemList", new List<int> { id });
            Assert.Equal(0, controller.GetItem(id).GetInt("isDelete"));

            Run(controller, "DelItemInfo", new List<int> { id }, "0", NodeProductStateEnum.All, false);
            // Deleting from the OnRecycleBin node removes the row for good, together with its
            // description and its pending operations.
            NetShop.Common.ExcResult purge = Run(controller, "DelItemInfo", new List<int> { id }, "0", NodeProductStateEnum.OnRecycleBin, false);
            Assert.Equal(0, purge.ResultList[0]);
            Assert.Null(controller.GetItem(id));
            Assert.Equal(0, Count("select count(*) from sp_itemContent where itemId={0}", id));
            Assert.Equal(0, Count("select count(*) from sp_listOperation where itemId={0}", id));
        }

        [Fact]
        public void DelItemInfo_OnlineProductDeletedOnlineToo_IsRecordedForDeletion()
        {
            int shopId = NewShop(1, "淘宝店");
            int online = NewProduct(shopId, "已上传");
            int local = NewProduct(shopId, "未上传");
            // Only this product gets an onLineKey, which marks it as uploaded.
            DbUtil.ExecuteSql("update sp_item set onLineKey='123' where id={0}", online);

            // With "1", a Delete operation is queued for the uploaded product only; the other has
            // nothing online to delete.
            Run(new ProductListController(), "DelItemInfo", new List<int> { online, local }, "1", NodeProductStateEnum.All, false);

            Assert.Equal(1, Count("select count(*) from sp_listOperation where itemId={0} and operationType={1}", online, (int)ListOperationEnum.Delete));
            Assert.Equal(0, Count("select count(*) from sp_listOperation where itemId={0} and operationType={1}", local, (int)ListOperationEnum.Delete));
        }

        [Fact]
        public void DelItemListOver_PurgesTheShopsBinAndDeletesItsPicturesFromThePhotoSpace()
        {
            int shopId = NewShop(1, "淘宝店");
            string photoUrl = CommonUtil.AppConfig.GetConfig("AppConfig", "SvrUrl", "PhotoSpace");
            PlatformApi.SendBytes("POST", photoUrl + "files/u1/a.jpg", new byte[] { 1 }, "image/jpeg");
            PlatformApi.SendBytes("POST", photoUrl + "files/u1/keep.jpg", new byte[] { 1 }, "image/jpeg");
            // The second picture is on another host, so only a.jpg in this description belongs to
            // the photo space.
            int binned = NewProduct(shopId, "旧货", content: "<img src=\"" + photoUrl + "files/u1/a.jpg\"><img src='http://other.example/b.jpg'>");
            int kept = NewProduct(shopId, "在售", content: "<img src=\"" + photoUrl + "files/u1/keep.jpg\">");
            ProductListController controller = new ProductListController();
            Run(controller, "DelItemInfo", new List<int> { binned }, "0", NodeProductStateEnum.All, false);

            // The true here makes DelItemListOver also delete the binned products' photo space
            // pictures.
            NetShop.Common.ExcResult r = Run(controller, "DelItemListOver", shopId, true);

            Assert.Equal(0, r.ResultList[0]);
            Assert.Null(controller.GetItem(binned));
            Assert.NotNull(controller.GetItem(kept));
            string[] left = PlatformApi.Send("GET", photoUrl + "files/?prefix=u1", null).Select(t => (string)t["path"]).ToArray();
            // keep.jpg stays because its product was never binned.
            Assert.Equal(new[] { "u1/keep.jpg" }, left);
        }

        [Fact]
        public void PastProduct_CopiesIntoAnotherShopWithItsParts()
        {
            int from = NewShop(1, "淘宝店");
            int to = NewShop(2, "拍拍店");
            int sortId = NewShopSort(from, "上衣");
            int id = NewProduct(from, "T恤", "A1", "<p>棉</p>", new Dictionary<int, string> { { sortId, "上衣" } });
            // The source is marked online and given state 1, so the test can show what the copy
            // does not inherit.
            DbUtil.ExecuteSql("update sp_item set onLineKey='99', state=1 where id={0}", id);

            NetShop.Common.ExcResult r = Run(new ProductListController(), "PastProduct", new List<ProductCopyInfoDTO> { new ProductCopyInfoDTO { SpItemId = id } }, to, false, false);

            Assert.Equal(0, r.ResultList[0]);
            Entity copy = new Entity("sp_item").GetFirstByWhere("shopId={0}", to);
            Assert.Equal("T恤", copy.GetString("name"));
            // The copy takes sysId 2 from the target shop.
            Assert.Equal(2, copy.GetInt("sysId"));
            Assert.Null(copy.GetString("onLineKey"));
            // Neither the online key nor the source shop's categories are carried over.
            Assert.Null(copy.GetString("shopSortIds"));
            Assert.Equal("<p>棉</p>", new ProductBaseController().GetContent(false, copy.GetInt("id")));
        }

        [Fact]
        public void UpdateProperty_DownloadsTheCategorysPropertiesAgain()
        {
            int sortId = Insert("sys_sysSort", "sysId", 1, "name", "女装");
            // The category's property is posted to the Taobao side through PlatformApi, for
            // UpdateProperty to fetch into sys_sysProperty.
            PlatformApi.Post("Taobao", "properties", new { sortId = sortId, name = "尺码", keys = "20509" });

            Run(new ProductListController(), "UpdateProperty", sortId);

            Assert.Equal("尺码", DbUtil.GetStringBySql("select name from sys_sysProperty where sortId={0}", sortId));
        }

        [Fact]
        public void ChangeName_RenamesAndChangesTheSellerCode()
        {
            int shopId = NewShop(1, "淘宝店");
            int id = NewProduct(shopId, "T恤", "A1");
            ChangeNameController controller = new ChangeNameController();
            Entity ent = null;

            // The name is trimmed before saving, and the saved entity comes back through ent.
            Assert.True(controller.SaveProductName(id.ToString(), id.ToString(), " 新T恤 ", ref ent));
            Assert.Equal("新T恤", ent.GetString("name"));
            Assert.True(controller.SaveProductSellerCode(id.ToString(), id.ToString(), "B2", ref ent));

            Entity item = new ProductListController().GetItem(id);
            Assert.Equal("新T恤", item.GetString("name"));
            Assert.Equal("B2", item.GetString("code"));
        }

        [Fact]
        public void ChangeName_ADuplicateInTheSameShopIsRefused_OtherShopsAndTheBinDoNotCount()
        {
            int shopId = NewShop(1, "淘宝店");
            int id = NewProduct(shopId, "T恤", "A1");
            NewProduct(shopId, "衬衫", "B2");
            int binned = NewProduct(shopId, "外套", "C3");
            NewProduct(NewShop(1, "别店"), "裙子", "D4");
            Run(new ProductListController(), "DelItemInfo", new List<int> { binned }, "0", NodeProductStateEnum.All, false);
            ChangeNameController controller = new ChangeNameController();
            Entity ent = null;

            // CheckName returns 1 when another live product in the same shop already has the name,
            // and the save is then refused.
            Assert.Equal(1, controller.CheckName(id.ToString(), "衬衫"));
            Assert.False(controller.SaveProductName(id.ToString(), id.ToString(), "衬衫", ref ent));
            Assert.Equal(1, controller.CheckSellerCode(id.ToString(), "B2"));
            Assert.False(controller.SaveProductSellerCode(id.ToString(), id.ToString(), "B2", ref ent));
            // Neither refused save fills ent.
            Assert.Null(ent);
            // The product's own name, a name used only in the bin and a code used only in another
            // shop all give 0.
            Assert.Equal(0, controller.CheckName(id.ToString(), "T恤"));
            Assert.Equal(0, controller.CheckName(id.ToString(), "外套"));
            Assert.Equal(0, controller.CheckSellerCode(id.ToString(), "D4"));
            Assert.Equal("T恤", new ProductListController().GetItem(id).GetString("name"));
        }

        [Fact]
        public void CopyProToTmp_MakesTemplates_ListsAndDeletesThem()
        {
            int shopId = NewShop(1, "淘宝店");
            int id = NewProduct(shopId, "T恤", "A1", "<p>棉</p>");
            Insert("sp_property", "itemId", id, "sysId", 1, "name", "材质", "value", "棉");
            ProductTplController controller = new ProductTplController();

            // CopyProToTmp returns null on success and an exception object on failure, as the next
            // test shows.
            Assert.Null(controller.CopyProToTmp(new List<int> { id }, 1));

            DataTable list = (DataTable)Run(new ProductTplController(), "GetBindingGrid", new ProductTplListDTO { TplName = "T" }).ResultList[0];
            // Only the template is listed, even though the original's name also contains T.
            int tplId = (int)Assert.Single(list.Rows.Cast<DataRow>())["id"];
            Assert.NotEqual(id, tplId);
            Assert.Equal("<p>棉</p>", new ProductBaseController().GetContent(false, tplId));
            // The template copies the product's description and its sp_property rows.
            Assert.Equal("棉", DbUtil.GetStringBySql("select value from sp_property where itemId={0}", tplId));

            // The original product is not a template, so DelTmp counts it as the one failure and
            // leaves it in place.
            NetShop.Common.ExcResult del = Run(new ProductTplController(), "DelTmp", new List<int> { tplId, id });
            Assert.Equal(1, del.ResultList[0]);
            Assert.Null(new ProductListController().GetItem(tplId));
            Assert.NotNull(new ProductListController().GetItem(id));
        }

        [Fact]
        public void CopyProToTmp_OneMissingProduct_RollsBackEveryCopy()
        {
            int shopId = NewShop(1, "淘宝店");
            int id = NewProduct(shopId, "T恤");

            // Id 999 is missing; the failure comes back as a returned exception, not a throw, and
            // the copy of id is rolled back with the rest.
            Exception ex = new ProductTplController().CopyProToTmp(new List<int> { id, 999 }, 1);

            Assert.NotNull(ex);
            Assert.Equal(0, Count("select count(*) from sp_item where isTmp=1"));
        }

        [Fact]
        public void GetSortUrl_DownloadsTheCategoryPageOnceADayAndHandsOutACopy()
        {
            int sortId = Insert("sys_sysSort", "sysId", 1, "name", "女装");
            PlatformApi.Post("Taobao", "properties", new { sortId = sortId, name = "颜色", value = "红色" });
            // The cache file for a category is Html\Sort\<id>.html under the program's domain
            // folder.
            string cached = CommonUtil.AppConfig.CurrentDomainDirectory + @"Html\Sort\" + sortId + ".html";
            // Deleting the cached page means the page has to be fetched again.
            File.Delete(cached);

            string page = (string)Run(new ProductBaseController(), "GetSortUrl", sortId).ResultList[0];

            // The caller gets a copy, not the cached file itself, yet the cache is written too.
            Assert.NotEqual(cached, page);
            Assert.Contains("红色", File.ReadAllText(page));
            Assert.True(File.Exists(cached));
            Entity row = new Entity("sys_sortHtml").GetFirstByWhere("sortId={0} and htmlType=0", sortId);
            // The sys_sortHtml row for the page, with htmlType 0, is marked with updateState 1.
            Assert.Equal(1, row.GetInt("updateState"));
        }

        [Fact]
        public void GetSortUrl_UnknownOrPagelessCategory_GivesTheBlankPage()
        {
            // This category row has only a sysId.
            int pageless = Insert("sys_sysSort", "sysId", 1);
            File.Delete(CommonUtil.AppConfig.CurrentDomainDirectory + @"Html\Sort\" + pageless + ".html");

            // Sort id 0 gives about:blank, while a bare category and an id with no row both give a
            // path ending in blank.html.
            Assert.Equal("about:blank", (string)Run(new ProductBaseController(), "GetSortUrl", 0).ResultList[0]);
            Assert.EndsWith("blank.html", (string)Run(new ProductBaseController(), "GetSortUrl", pageless).ResultList[0]);
            Assert.EndsWith("blank.html", (string)Run(new ProductBaseController(), "GetSortUrl", pageless + 100).ResultList[0]);
        }

        [Fact]
        public void GetShopSort_GivesTheUsersShopsAndTheirCategories()
        {
            int shopId = NewShop(1, "淘宝店");
            NewShopSort(shopId, "上衣");
            int stranger = NewShop(1, "别人的店");
            // Moving this shop to another user should hide it and its categories from getShopSort.
            DbUtil.ExecuteSql("update sys_shop set sszgUserName='other' where id={0}", stranger);
            NewShopSort(stranger, "别人的");
            DataTable sorts = null, shops = null;

            new ProductFiterController().getShopSort(ref sorts, ref shops);

            // Only the tester's shop and its one category come back.
            Assert.Equal("淘宝店", Assert.Single(shops.Rows.Cast<DataRow>())["name"]);
            Assert.Equal("上衣", Assert.Single(sorts.Rows.Cast<DataRow>())["sortName"]);
        }
    }
}
