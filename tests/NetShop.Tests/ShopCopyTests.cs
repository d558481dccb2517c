/*
 * Tests copying products from a shop on one platform to a shop on another. Sort creates platform
 * categories, and putting two of them in the same sys_prdSortRel group makes them match across
 * platforms. The move runs asynchronously: BeginMoveProduct starts it, and WaitForMove polls
 * IsStopMove before any result is read. Controller steps named by a code string go through Run,
 * and their outputs are unpacked from ResultList.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShopEngine;
using Xunit;

namespace NetShop.Tests
{
    public class ShopCopyTests : ProductTestBase
    {
        /// <summary>
        /// A platform category, in the group of matching categories when one is given.
        /// </summary>
        private static int Sort(int sysId, string name, int group = 0)
        {
            int id = Insert("sys_sysSort", "sysId", sysId, "name", name);
            // With group 0 no relation row is made, so the category has no match on another
            // platform.
            if (group > 0)
            {
                // The group id is written as prdSortId. Every category inserted with the same
                // group therefore matches the others, e.g. 女装 on platform 1 and 服饰 on platform 2
                // with group 1.
                DbUtil.ExecuteSql("insert into sys_prdSortRel (prdSortId, prdSysSortId) values ({0},{1})", group, id);
            }
            return id;
        }

        private static int Product(int shopId, string name, int sortId, string content = "<p>desc</p>")
        {
            int id = NewProduct(shopId, name, content: content);
            // The product is created first and then given its platform category directly in
            // sp_item.
            DbUtil.ExecuteSql("update sp_item set spSortId={0} where id={1}", sortId, id);
            return id;
        }

        private static T Result<T>(BaseController controller, string code, params object[] args)
        {
            // Casts the first output of the step. A wrong T throws InvalidCastException, and a
            // step with no output throws on the index.
            return (T)Run(controller, code, args).ResultList[0];
        }

        private static void WaitForMove(Func<bool> stopped)
        {
            // Polls up to 200 times at 50 ms, which is about ten seconds, then asserts that the
            // move stopped. A move that hangs therefore fails the test instead of blocking it.
            for (int i = 0; i < 200 && !stopped(); i++) Thread.Sleep(50);
            Assert.True(stopped());
        }

        [Fact]
        public void ShopCopyController_CopiesATaobaoShopsProductsToAPaipaiShopWithTheirCategoriesAndMakesTheirUploadTasks()
        {
            int taobao = NewShop(1, "淘宝店"), paipai = NewShop(2, "拍拍店");
            int tbSort = Sort(1, "女装", 1), ppSort = Sort(2, "服饰", 1);
            int a = Product(taobao, "连衣裙", tbSort), b = Product(taobao, "半身裙", tbSort);
            ShopCopyController controller = new ShopCopyController();

            Dictionary<int, ShopCopyDTO> dtos = Result<Dictionary<int, ShopCopyDTO>>(controller, "GetPrdInfoForCopy", taobao, paipai);
            // Changes the DTOs in place. Afterwards each SourcePrdSortName holds the matching
            // category name of the target platform, 服饰.
            Result<Dictionary<int, ShopCopyDTO>>(controller, "TranseferPrdSort", taobao, paipai, dtos);
            // TargetPrdSortId is taken from SourcePrdSortId. The copies then carry the target
            // category ppSort, as checked below, so after the transfer that field holds the
            // matched category.
            foreach (ShopCopyDTO dto in dtos.Values) dto.TargetPrdSortId = dto.SourcePrdSortId;
            controller.BeginMoveProduct(taobao, paipai, false, dtos);
            WaitForMove(() => controller.IsStopMove);
            List<WaitUploadDataDTO> waiting = controller.GetWaitUploadData(new List<Entity> { controller.GetShopEntityByShopId(paipai) }).ToList();
            // The "save" step returns a map from target product id to upload task id.
            // SetUploadTask then writes these ids into DicTargetPrdIdAndShopCopyDTO.
            Dictionary<int, int> tasks = Result<Dictionary<int, int>>(controller, "save", paipai, waiting);
            controller.SetUploadTask(controller.DicTargetPrdIdAndShopCopyDTO, paipai);

            Assert.Equal(new[] { "服饰", "服饰" }, dtos.Values.Select(d => d.SourcePrdSortName));
            Assert.Equal(2, controller.LstGetProductIds.Count);
            DataTable copies = DbUtil.FindDtBySql("select name, spSortId, sysId from sp_item where shopId={0} order by id", paipai);
            Assert.Equal(new[] { "连衣裙|" + ppSort + "|2", "半身裙|" + ppSort + "|2" }, copies.Rows.Cast<DataRow>().Select(r => r[0] + "|" + r[1] + "|" + r[2]));
            Assert.Equal(controller.LstGetProductIds.OrderBy(i => i), tasks.Keys.OrderBy(i => i));
            Assert.All(controller.DicTargetPrdIdAndShopCopyDTO, kv => Assert.Equal(tasks[kv.Key], kv.Value.UploadTaskId));
            // Each copied product must have its own product_add upload task for the target shop
            // with uploadState 1.
            Assert.Equal(2, new Entity("sys_uploadTaskDetail").CountByWhere("shopId={0} and dataOperateCode='product_add' and uploadState=1", paipai));
            // The keys are the source product ids, in the order they were created.
            Assert.Equal(new[] { a, b }, dtos.Keys);
        }

        [Fact]
        public void ShopCopyController_CountsThePicturesToMoveAndChecksWhatArrived()
        {
            int taobao = NewShop(1, "淘宝店"), paipai = NewShop(2, "拍拍店");
            string own = NetShop.OperateUtil.WebServiceFactory.PhotoSpaceUrl + "files/1/a.jpg";
            // The content has an image from the shop's own photo space, one from another host, and
            // an img without src. The expected count of 2 covers the two that have a src.
            int a = Product(taobao, "连衣裙", 0, "<img src=\"" + own + "\"><img src='http://other.example/b.jpg'><img alt=x>");
            int gone = Product(paipai, "半身裙", 0);
            ShopCopyController controller = new ShopCopyController();
            Dictionary<int, ShopCopyDTO> dtos = Result<Dictionary<int, ShopCopyDTO>>(controller, "GetPrdInfoForCopy", taobao, paipai);

            Result<Dictionary<int, ShopCopyDTO>>(controller, "GetPhotoNums", dtos);
            // The product is deleted before the check, so CheckPrdExist returns only a, the
            // product that is still there.
            controller.DeletePrd(gone);
            IList<int> arrived = Result<IList<int>>(controller, "CheckPrdExist", new List<int> { a, gone });

            Assert.Equal("有2张图片需要搬家", dtos[a].Result);
            Assert.Equal(new[] { a }, arrived);
        }

        [Fact]
        public void MoveProductController_CopiesTheChosenProductsToAnotherPlatformIntoTheChosenShopCategory()
        {
            int taobao = NewShop(1, "淘宝店"), paipai = NewShop(2, "拍拍店");
            int tbSort = Sort(1, "女装", 1), ppSort = Sort(2, "服饰", 1);
            // b's category 男装 has no group, so it has no match on platform 2.
            int a = Product(taobao, "连衣裙", tbSort, "<p>裙</p>"), b = Product(taobao, "半身裙", Sort(1, "男装"));
            int shopSort = NewShopSort(paipai, "新品");
            MoveProductController controller = new MoveProductController();

            // TranseferSort returns a map from product to target category in ResultList[0], and a
            // map from product to target category name in ResultList[1], where b gets "".
            NetShop.Common.ExcResult sorts = Run(controller, "TranseferSort", taobao, paipai, new List<int> { a, b });
            Dictionary<int, int> toSorts = (Dictionary<int, int>)sorts.ResultList[0];
            // a goes into the shop category shopSort, while b gets "0". b's copy therefore ends
            // with spSortId 0 and empty shop category fields.
            controller.BeginMoveProduct(new Dictionary<int, string> { { a, shopSort.ToString() }, { b, "0" } }, toSorts, null, paipai, 1, 2, true);
            WaitForMove(() => controller.IsStopMove);

            Assert.Equal(new Dictionary<int, string> { { a, "服饰" }, { b, "" } }, sorts.ResultList[1]);
            // DicPrdIdAndName is expected to be empty once the move has finished.
            Assert.Empty(controller.DicPrdIdAndName);
            DataTable copies = controller.GetProductsByIds(paipai, controller.LstGetProductIds.ToList());
            Assert.Equal(new[] { "连衣裙|" + ppSort + "|" + shopSort + "|新品", "半身裙|0||" }, copies.Rows.Cast<DataRow>().Select(r => r["name"] + "|" + r["spSortId"] + "|" + r["shopSortIds"] + "|" + r["shopSortNames"]));
            // The description of the first copy is copied unchanged from a.
            Assert.Equal("<p>裙</p>", new NetShop.Client.Service.ProductBase().GetContent(false, controller.LstGetProductIds[0]));
            // After the move, both source ids are reported as already present in the target shop.
            Assert.Equal(new[] { a, b }, controller.FindItemIdIfTargetShopHave(taobao, paipai).Rows.Cast<DataRow>().Select(r => DataConvert.ToInt(r["id"])));
        }

        [Fact]
        public void MoveProductController_GivesTheSellPropertiesAndTheAmazonThemesOfTheProducts()
        {
            int paipai = NewShop(2, "拍拍店");
            int amazonSort = Sort(5, "鞋");
            int a = Product(paipai, "凉鞋", 0);
            // Gives the product one sell property, 尺码, with property id 31 on platform 2.
            DbUtil.ExecuteSql("insert into sp_property (itemId, sysId, propertyId, name, value, isSellPro) values ({0}, 2, 31, '尺码', '38', 1)", a);
            // Gives the platform 5 category a theme property with two values. Only the Size value
            // gets a child property row, through parentPropertyValue.
            DbUtil.ExecuteSql("insert into sys_sysProperty (sysId, sortId, name, keys) values (5, {0}, '变体主题', 'VariationTheme')", amazonSort);
            int theme = DbUtil.GetIntBySql("select id from sys_sysProperty where keys='VariationTheme'");
            DbUtil.ExecuteSql("insert into sys_sysPropertyValue (sysId, sortId, propertyId, name, value, hasChildProperty) values (5, {0}, {1}, '尺码', 'Size', 1)", amazonSort, theme);
            DbUtil.ExecuteSql("insert into sys_sysPropertyValue (sysId, sortId, propertyId, name, value, hasChildProperty) values (5, {0}, {1}, '尺码-颜色', 'SizeColor', 1)", amazonSort, theme);
            DbUtil.ExecuteSql("insert into sys_sysProperty (sysId, sortId, name, keys, parentId, parentPropertyValue) values (5, {0}, '尺码', 'Size', {1}, 'Size')", amazonSort, theme);
            Dictionary<int, ShopCopyDTO> dtos = new Dictionary<int, ShopCopyDTO> { { a, new ShopCopyDTO { SourcePrdId = a, TargetPrdSortId = amazonSort } } };
            MoveProductController controller = new MoveProductController();

            // GetSellPro fills DicSellProNameAndProId of each DTO. ResultList[1] maps product a to
            // 2.
            NetShop.Common.ExcResult r = Run(controller, "GetSellPro", dtos, 2, 5);

            Assert.Equal(new Dictionary<string, int> { { "尺码", 31 } }, dtos[a].DicSellProNameAndProId);
            Assert.Equal(new Dictionary<int, int> { { a, 2 } }, r.ResultList[1]);
            DataTable values = controller.GetThemeValues(amazonSort);
            Assert.Equal(new[] { "尺码", "尺码-颜色" }, values.Rows.Cast<DataRow>().Select(v => (string)v["name"]));
            Assert.Equal(new[] { "尺码" }, controller.GetThemeProperties(DataConvert.ToInt(values.Rows[0]["id"])).Rows.Cast<DataRow>().Select(p => (string)p["name"]));
            // The second theme value, SizeColor, has no child property row, so it gives an empty
            // table.
            Assert.Equal(0, controller.GetThemeProperties(DataConvert.ToInt(values.Rows[1]["id"])).Rows.Count);
        }
    }
}
