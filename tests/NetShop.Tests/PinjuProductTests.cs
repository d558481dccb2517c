/*
 * Drives the Pinju product list, detail and template controllers against the database and the
 * photo space service configured under SvrUrl/PhotoSpace. Pictures are first uploaded under the pj
 * prefix and referenced from product descriptions, so the tests can check which deletions also
 * remove them. Controller actions named by string go through Run, and ResultList[0] holds either
 * the result or the count of ids that failed.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopEngine;
using Xunit;

namespace NetShop.Tests
{
    public class PinjuProductTests : ProductTestBase
    {
        private static string PhotoSpace
        {
            get { return AppConfig.GetConfig("AppConfig", "SvrUrl", "PhotoSpace"); }
        }

        private static string[] PhotoFiles()
        {
            // Lists the files under the pj prefix and sorts the paths, so the asserts can compare
            // them with a fixed array whatever order the service returns.
            return PlatformApi.Send("GET", PhotoSpace + "files/?prefix=pj", null).Select(t => (string)t["path"]).OrderBy(p => p).ToArray();
        }

        [Fact]
        public void ListedDelistedAndDeleted_TheDescriptionsPictureIsRemovedFromThePhotoSpace()
        {
            int shopId = NewShop(6, "品聚店");
            PlatformApi.SendBytes("POST", PhotoSpace + "files/pj/a.jpg", new byte[] { 1 }, "image/jpeg");
            PlatformApi.SendBytes("POST", PhotoSpace + "files/pj/keep.jpg", new byte[] { 1 }, "image/jpeg");
            // Only this product is deleted; keep.jpg, which the second product references, has to
            // survive.
            int id = NewProduct(shopId, "茶杯", content: "<p><img src=\"" + PhotoSpace + "files/pj/a.jpg\"/></p>");
            NewProduct(shopId, "茶壶", content: "<img src='" + PhotoSpace + "files/pj/keep.jpg'>");
            PinjuProductListController controller = new PinjuProductListController();

            // The name filter 杯 matches only 茶杯, not 茶壶.
            DataTable listed = (DataTable)Run(controller, "GetPrdInfo", new ProductListQuery { ShopId = shopId, Name = "杯" }).ResultList[0];
            Run(controller, "EnlistItem", new List<int> { id }, ListOperationEnum.OnSale);
            int onSale = new Entity("sp_item").FindByKey(id).GetInt("state");
            Run(controller, "EnlistItem", new List<int> { id }, ListOperationEnum.InStock);
            int inStock = new Entity("sp_item").FindByKey(id).GetInt("state");
            // The delete from the All node only moves the product to the bin, which RecItemList
            // can undo in a later test. The second delete, from the 已删除 node, removes the row and
            // the picture its description points to.
            Run(controller, "DelItemInfo", new List<int> { id }, "0", NodeProductStateEnum.All, true);
            NetShop.Common.ExcResult r = Run(controller, "DelItemInfo", new List<int> { id }, "0", NodeProductStateEnum.已删除, true);

            Assert.Equal(id, DataConvert.ToInt(Assert.Single(listed.Rows.Cast<DataRow>())["id"]));
            Assert.Equal((int)ProductStateEnum.出售中, onSale);
            Assert.Equal((int)ProductStateEnum.仓库中, inStock);
            Assert.Equal(0, r.ResultList[0]);
            Assert.Null(new Entity("sp_item").FindByKey(id));
            // a.jpg is gone, and keep.jpg, used by the other product, remains.
            Assert.Equal(new[] { "pj/keep.jpg" }, PhotoFiles());
        }

        [Fact]
        public void Deleted_APictureWithAStyledTag_IsRemovedWithoutHanging()
        {
            PlatformApi.SendBytes("POST", PhotoSpace + "files/pj/a.jpg", new byte[] { 1 }, "image/jpeg");
            // The long style attribute follows src inside the same tag; the delete must get
            // through it and still find the picture.
            string style = "margin: 0; padding: 0; border: 0; width: 750px; height: 500px; display: block; float: none; vertical-align: top; text-align: center; line-height: 0; font-size: 0; max-width: 100%;";
            int id = NewProduct(NewShop(6, "品聚店"), "茶杯", content: "<img src=\"" + PhotoSpace + "files/pj/a.jpg\" style=\"" + style + "\">");
            // The delete runs on a background thread so that, if it hangs, Join times out and the
            // test fails instead of blocking, and the thread cannot keep the process alive.
            Thread delete = new Thread(() => Run(new PinjuProductListController(), "DelItemInfo", new List<int> { id }, "0", NodeProductStateEnum.已删除, true)) { IsBackground = true };
            delete.Start();

            // Join waits at most 20000 ms, that is 20 seconds.
            Assert.True(delete.Join(20000));
            Assert.Empty(PhotoFiles());
        }

        [Fact]
        public void DelItemListOver_PurgesTheBin_PicturesOnlyWhenAsked()
        {
            int shopId = NewShop(6, "品聚店");
            PlatformApi.SendBytes("POST", PhotoSpace + "files/pj/a.jpg", new byte[] { 1 }, "image/jpeg");
            int id = NewProduct(shopId, "茶杯", content: "<img src=\"" + PhotoSpace + "files/pj/a.jpg\">");
            int kept = NewProduct(shopId, "茶壶");
            PinjuProductListController controller = new PinjuProductListController();
            Run(controller, "DelItemInfo", new List<int> { id }, "0", NodeProductStateEnum.All, false);

            // Only the binned product is purged; the false passed here keeps a.jpg in the photo
            // space.
            NetShop.Common.ExcResult r = Run(controller, "DelItemListOver", shopId, false);

            Assert.Equal(0, r.ResultList[0]);
            Assert.Null(new Entity("sp_item").FindByKey(id));
            // kept never went to the bin, so the purge leaves it alone.
            Assert.NotNull(new Entity("sp_item").FindByKey(kept));
            Assert.Equal(new[] { "pj/a.jpg" }, PhotoFiles());
        }

        [Fact]
        public void SaveItemSort_RestoreAndPaste_CountTheFailures()
        {
            int shopId = NewShop(6, "品聚店");
            int other = NewShop(6, "品聚二店");
            int sortId = NewShopSort(shopId, "杯子");
            int id = NewProduct(shopId, "茶杯");
            PinjuProductListController controller = new PinjuProductListController();

            // Id 404 does not exist, so one of the two products fails and the count in
            // ResultList[0] is 1.
            NetShop.Common.ExcResult sorted = Run(controller, "SaveItemSort", "replace", new List<int> { id, 404 }, shopId, new Dictionary<int, string> { { sortId, "杯子" } });
            Run(controller, "DelItemInfo", new List<int> { id }, "0", NodeProductStateEnum.All, false);
            NetShop.Common.ExcResult restored = Run(controller, "RecItemList", new List<int> { id });
            // Pasting into the second shop also fails once, for 404; the one copy that is made
            // lands there with isTmp=1.
            NetShop.Common.ExcResult pasted = Run(controller, "PastProduct", new List<ProductCopyInfoDTO> { new ProductCopyInfoDTO { SpItemId = id }, new ProductCopyInfoDTO { SpItemId = 404 } }, other, false, true);

            Assert.Equal(1, sorted.ResultList[0]);
            Assert.Equal("杯子", new Entity("sp_item").FindByKey(id).GetString("shopSortNames"));
            Assert.Equal(0, restored.ResultList[0]);
            Assert.Equal(0, new Entity("sp_item").FindByKey(id).GetInt("isDelete"));
            Assert.Equal(1, pasted.ResultList[0]);
            Assert.Equal(1, new Entity("sp_item").CountByWhere("shopId={0} and isTmp=1", other));
        }

        [Fact]
        public void SaveItemContent_AndTheProductPageUrl()
        {
            int id = NewProduct(NewShop(6, "品聚店"), "茶杯");
            PinjuProductListController controller = new PinjuProductListController();

            Assert.True(controller.SaveItemContent(id, "<p>新描述</p>"));
            Assert.Equal("<p>新描述</p>", new ProductBaseController().GetContent(false, id));
            // The page URL is the Pinju site URL plus store/items/ and the id given, 77.
            Assert.Equal(PlatformApi.SiteUrl("Pinju") + "store/items/77", controller.GetUrl(6, "77"));
        }

        [Fact]
        public void Detail_InsertsAndUpdatesAProduct()
        {
            int shopId = NewShop(6, "品聚店");
            PinjuProductDetailController controller = new PinjuProductDetailController();
            Entity item = new Entity("sp_item");
            item["shopId"] = shopId;
            item["name"] = "茶杯";
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            // Insert and Update share one helper and one transaction; the check reads the row back
            // after Commit.
            helper.BeginTransaction();
            int id = controller.Insert(helper, false, item, null, new List<PictureInfo>());
            item["name"] = "新茶杯";
            controller.Update(helper, false, item, null, null);
            helper.Commit();

            Entity saved = controller.GetPrdOrTmpInfo(false, id);
            Assert.Equal("新茶杯", saved.GetString("name"));
            // sysId 6 comes from the shop, since the item sets only shopId and name.
            Assert.Equal(6, saved.GetInt("sysId"));
        }

        [Fact]
        public void Templates_ListsAndDeletes_CountingTheFailures()
        {
            int shopId = NewShop(6, "品聚店");
            int id = NewProduct(shopId, "茶杯");
            // Copying the product with 6 makes the single template row with isTmp=1 that the list
            // should show.
            new ProductTplController().CopyProToTmp(new List<int> { id }, 6);
            int tpl = new Entity("sp_item").GetFirstByWhere("isTmp=1").GetInt("id");
            PinjuProductTplController controller = new PinjuProductTplController();

            DataTable dt = (DataTable)Run(controller, "GetBindingGrid", new ProductTplListDTO { ShopId = shopId }).ResultList[0];
            // id is an ordinary product, not a template, so its delete is the one failure counted,
            // while tpl is removed.
            NetShop.Common.ExcResult r = Run(controller, "DelTmp", new List<int> { tpl, id });

            Assert.Equal(tpl, DataConvert.ToInt(Assert.Single(dt.Rows.Cast<DataRow>())["id"]));
            Assert.Equal(1, r.ResultList[0]);
            Assert.Equal(0, new Entity("sp_item").CountByWhere("isTmp=1"));
        }
    }
}
