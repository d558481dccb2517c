/*
 * Exercises the controllers of the Amazon product screens against the test database and the
 * platform data posted through PlatformApi. It covers saving a product with its Amazon parts,
 * partial updates, list search, ASIN and picture lookups, deletion, restore, copying into
 * templates and other shops, the category tree and the template list. NewAmazonShop and
 * NewAmazonProduct build the fixtures, and each product goes through
 * AmazonProductDetailController.Insert in its own committed transaction. List and template actions
 * are called through Run with the action's name, and their outcome is read from ResultList[0].
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopEngine;
using Xunit;

namespace NetShop.Tests
{
    public class AmazonProductTests : ProductTestBase
    {
        /// <summary>
        /// The 5 is the value the Insert test reads back as the product's sysId, and "A1SELLER" is
        /// the seller id the UpdateASIN test matches against posted Amazon products.
        /// </summary>
        private static int NewAmazonShop()
        {
            return NewShop(5, "亚马逊店", "A1SELLER");
        }

        /// <summary>
        /// Builds a row of the given table with one column set; each Amazon part passed to Insert
        /// and Update is made this way.
        /// </summary>
        private static Entity Part(string table, string column, object value)
        {
            Entity e = new Entity(table);
            e[column] = value;
            return e;
        }

        /// <summary>
        /// An Amazon product made the way its detail form makes it, with its Amazon parts.
        /// </summary>
        private static int NewAmazonProduct(int shopId, string name, string sku, int parentId = 0, string asin = null, bool isTmp = false)
        {
            Entity item = new Entity("sp_item");
            item["name"] = name;
            item["code"] = sku;
            item["price"] = 99m;
            item["nums"] = 5;
            item["parentId"] = parentId;
            // Insert works within the caller's helper and transaction, so the helper opens one
            // here and commits it before the id is returned.
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            // The single sp_sysSort part with sysSortId 2 is what later shows up as the item's
            // spSortId, and the one picture points into the img folder under the program's startup
            // path.
            int id = new AmazonProductDetailController().Insert(helper, isTmp, null, shopId, item, Part("sp_itemContent", "content", "good"),
                Part("amazon_sp_item", "asin", asin), Part("amazon_sp_itemWarranty", "warranty", "一年"), Part("amazon_sp_itemWarnings", "warnings", "小心"),
                Part("amazon_sp_itemKeyWords", "keyWords", "书"), new List<Entity> { Part("sp_sysSort", "sysSortId", 2) },
                new List<PictureInfo> { new PictureInfo { FullPath = System.Windows.Forms.Application.StartupPath + @"\img\1.jpg", PicIndex = 0 } });
            helper.Commit();
            return id;
        }

        [Fact]
        public void Insert_SavesTheProductWithItsAmazonPartsCategoryAndPictures()
        {
            int shopId = NewAmazonShop();

            int id = NewAmazonProduct(shopId, "小说", "SKU1");

            Entity item = null, content = null, amazon = null, warranty = null, warnings = null, keyWords = null;
            List<PictureInfo> pictures = null;
            new AmazonProductDetailController().GetPrdOrTmpInfo(false, id, ref item, ref content, ref amazon, ref warranty, ref warnings, ref keyWords, ref pictures);
            // sysId 5 comes from the shop made by NewAmazonShop, not from the item, which never
            // sets it.
            Assert.Equal(5, item.GetInt("sysId"));
            Assert.Equal(2, item.GetInt("spSortId"));
            Assert.Equal("good", content.GetString("content"));
            Assert.Equal(new[] { "一年", "小心", "书" }, new[] { warranty.GetString("warranty"), warnings.GetString("warnings"), keyWords.GetString("keyWords") });
            Assert.EndsWith(@"\img\1.jpg", Assert.Single(pictures).FullPath);
            // Exactly one category row is stored for the item, carrying both the shop's sysId and
            // the chosen sysSortId.
            Assert.Equal(1, DbUtil.GetIntBySql("select count(*) from sp_sysSort where itemId={0} and sysId=5 and sysSortId=2", id));
        }

        [Fact]
        public void Update_ChangesTheGivenParts_NullPartsStay()
        {
            int id = NewAmazonProduct(NewAmazonShop(), "小说", "SKU1");
            Entity item = Part("sp_item", "name", "新小说");

            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            // Only the item, the amazon_sp_item part (brand) and the warnings part are given;
            // content, warranty, keywords and the last three arguments are null, and the asserts
            // below show those keep their inserted values.
            new AmazonProductDetailController().Update(helper, false, id, item, null, Part("amazon_sp_item", "brand", "某社"), null, Part("amazon_sp_itemWarnings", "warnings", "无"), null, null, null);
            helper.Commit();

            Entity i = null, content = null, amazon = null, warranty = null, warnings = null, keyWords = null;
            new AmazonProductDetailController().GetPrdOrTmpInfoEntity(false, id, ref i, ref content, ref amazon, ref warranty, ref warnings, ref keyWords);
            Assert.Equal("新小说", i.GetString("name"));
            // spSortId is still 2 from Insert, since no category list was passed to Update.
            Assert.Equal(2, i.GetInt("spSortId"));
            Assert.Equal("某社", amazon.GetString("brand"));
            Assert.Equal("无", warnings.GetString("warnings"));
            Assert.Equal("一年", warranty.GetString("warranty"));
            Assert.Equal("good", content.GetString("content"));
        }

        [Fact]
        public void Update_APictureFromOutsideTheProgramFolder_IsCopiedUnderItAndReadBack()
        {
            int id = NewAmazonProduct(NewAmazonShop(), "小说", "SKU1");
            // The picture lives in the test's own folder, outside the program folder; the assert
            // checks only that the path read back holds the same three bytes.
            string outside = System.IO.Path.Combine(Dir, "a1.jpg");
            System.IO.File.WriteAllBytes(outside, new byte[] { 1, 2, 3 });

            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            new AmazonProductDetailController().Update(helper, false, id, Part("sp_item", "name", "小说"), null, null, null, null, null, null, new List<PictureInfo> { new PictureInfo { FullPath = outside } });
            helper.Commit();

            Entity i = null, content = null, amazon = null, warranty = null, warnings = null, keyWords = null;
            List<PictureInfo> pictures = null;
            new AmazonProductDetailController().GetPrdOrTmpInfo(false, id, ref i, ref content, ref amazon, ref warranty, ref warnings, ref keyWords, ref pictures);
            Assert.Equal(new byte[] { 1, 2, 3 }, System.IO.File.ReadAllBytes(Assert.Single(pictures).FullPath));
        }

        [Fact]
        public void GetPrdInfo_ListsAChildWithItsParentOnce()
        {
            int shopId = NewAmazonShop();
            int parent = NewAmazonProduct(shopId, "T恤", "P1");
            NewAmazonProduct(shopId, "T恤 红 L", "P1-R-L", parent);
            NewAmazonProduct(shopId, "T恤 红 M", "P1-R-M", parent);

            // The name filter "红" matches both children; the three rows are those two plus their
            // parent, and the parent appears once even though both children lead to it.
            NetShop.Common.ExcResult r = Run(new AmazonProductListController(), "GetPrdInfo", new ProductListQuery { ShopId = shopId, Name = "红" });

            DataTable dt = (DataTable)r.ResultList[0];
            Assert.Equal(3, dt.Rows.Count);
            Assert.Single(dt.Select("id=" + parent));
        }

        [Fact]
        public void UpdateASIN_TakesTheAsinAmazonHoldsForEachSku()
        {
            int shopId = NewAmazonShop();
            int id = NewAmazonProduct(shopId, "小说", "SKU1");
            NewAmazonProduct(shopId, "未上架", "SKU2");
            // Only SKU1 is posted under this shop's seller; SKU2's ASIN belongs to seller OTHER,
            // so the map holds SKU1 alone.
            PlatformApi.Post("Amazon", "products", new { sellerId = "A1SELLER", sku = "SKU1", asin = "B00ASIN001" });
            PlatformApi.Post("Amazon", "products", new { sellerId = "OTHER", sku = "SKU2", asin = "B00ASIN999" });
            AmazonProductListController controller = new AmazonProductListController();

            // UpdateASIN only fetches the SKU-to-ASIN map; UpdataASIN then writes it into
            // amazon_sp_item.
            NetShop.Common.ExcResult r = Run(controller, "UpdateASIN", controller.GetEntSpItemList(shopId), shopId);
            Dictionary<string, string> asins = (Dictionary<string, string>)r.ResultList[0];
            controller.UpdataASIN(asins, shopId);

            Assert.Equal(new Dictionary<string, string> { { "SKU1", "B00ASIN001" } }, asins);
            Assert.Equal("B00ASIN001", DbUtil.GetStringBySql("select asin from amazon_sp_item where itemId={0}", id));
        }

        [Fact]
        public void CheckPicOfAmazon_GivesEachAsinsPicture_ThePlaceholderCountsAsNone()
        {
            int shopId = NewAmazonShop();
            PlatformApi.Post("Amazon", "products", new { sku = "S1", asin = "B1", smallImage = "http://img.example/b1.jpg" });
            // The image URL in this product's smallImage is the no-image placeholder, which
            // CheckPicOfAmazon reports as an empty string.
            PlatformApi.Post("Amazon", "products", new { sku = "S2", asin = "B2", smallImage = "http://g-ec4.images-amazon.com/images/G/28/x-site/icons/no-img-sm._V192562228_.gif" });

            // ASINs are passed in groups; B9 has no product on the platform and is left out of the
            // result rather than given an empty value.
            NetShop.Common.ExcResult r = Run(new AmazonProductListController(), "CheckPicOfAmazon", new List<List<string>> { new List<string> { "B1", "B9" }, new List<string> { "B2" } }, shopId);

            Assert.Equal(new Dictionary<string, string> { { "B1", "http://img.example/b1.jpg" }, { "B2", "" } }, r.ResultList[0]);
        }

        [Fact]
        public void DelItemInfo_PublishedProductIsDeletedOnAmazonAndHere_OthersGoToTheBin()
        {
            int shopId = NewAmazonShop();
            int published = NewAmazonProduct(shopId, "在售", "S1");
            int draft = NewAmazonProduct(shopId, "草稿", "S2");
            // The item id the platform assigns is stored as onLineKey, which is what marks the
            // first product as published.
            string key = (string)PlatformApi.Post("Amazon", "items", new { title = "在售" })["id"];
            DbUtil.ExecuteSql("update sp_item set onLineKey={0} where id={1}", key, published);
            AmazonProductListController controller = new AmazonProductListController();

            // With PublishedList the product is deleted on Amazon and its local rows,
            // amazon_sp_item included, are removed; with All the draft only gets isDelete=1.
            Run(controller, "DelItemInfo", new List<int> { published }, "0", NodeProductStateEnum.PublishedList);
            Run(controller, "DelItemInfo", new List<int> { draft }, "0", NodeProductStateEnum.All);

            Assert.Null(PlatformApi.Get("Amazon", "items", key));
            Assert.Null(controller.GetEntById(published, false));
            Assert.Equal(0, DbUtil.GetIntBySql("select count(*) from amazon_sp_item where itemId={0}", published));
            Assert.Equal(1, controller.GetEntById(draft, false).GetInt("isDelete"));
        }

        [Fact]
        public void RecItemList_RestoresATopProductWithItsChildren()
        {
            int shopId = NewAmazonShop();
            int parent = NewAmazonProduct(shopId, "T恤", "P1");
            int child = NewAmazonProduct(shopId, "T恤 L", "P1-L", parent);
            // Marks every product deleted, the child included, so the child's restore can only
            // come from restoring its parent.
            DbUtil.ExecuteSql("update sp_item set isDelete=1");
            AmazonProductListController controller = new AmazonProductListController();

            NetShop.Common.ExcResult r = Run(controller, "RecItemList", new List<int> { parent });

            Assert.Equal(0, r.ResultList[0]);
            Assert.Equal(0, controller.GetEntById(child, false).GetInt("isDelete"));
        }

        [Fact]
        public void SaveAsProduct_CopiesIntoTemplatesWithTheAmazonParts_PastProductIntoAnotherShop()
        {
            int shopId = NewAmazonShop();
            int other = NewAmazonShop();
            int id = NewAmazonProduct(shopId, "小说", "SKU1", asin: "B1");
            AmazonProductListController controller = new AmazonProductListController();

            // SaveAsProduct copies the product into a template row (isTmp=1) that keeps the source
            // shop's id and its Amazon parts, such as the warranty.
            Run(controller, "SaveAsProduct", new List<int> { id }, shopId);
            // PastProduct copies the original product into the other shop, and the copy keeps the
            // ASIN B1 in its amazon_sp_item row.
            NetShop.Common.ExcResult r = Run(controller, "PastProduct", new List<ProductCopyInfoDTO> { new ProductCopyInfoDTO { SpItemId = id } }, other, false, false);

            Entity tpl = new Entity("sp_item").GetFirstByWhere("isTmp=1");
            Assert.Equal(shopId, tpl.GetInt("shopId"));
            Assert.Equal("一年", DbUtil.GetStringBySql("select warranty from amazon_sp_itemWarranty where itemId={0}", tpl.GetInt("id")));
            Assert.Equal(0, r.ResultList[0]);
            Assert.Equal("B1", DbUtil.GetStringBySql("select a.asin from amazon_sp_item a inner join sp_item i on i.id=a.itemId where i.shopId={0}", other));
        }

        [Fact]
        public void SaveAsProduct_AMissingProductGivesTheError()
        {
            // No product has id 404, so the action reports an ArgumentException in its result and
            // writes no sp_item row.
            NetShop.Common.ExcResult r = Run(new AmazonProductListController(), "SaveAsProduct", new List<int> { 404 }, NewAmazonShop());

            Assert.IsType<System.ArgumentException>(r.ResultList[0]);
            Assert.Equal(0, DbUtil.GetIntBySql("select count(*) from sp_item"));
        }

        [Fact]
        public void Catalog_TreeSearchAndCategory()
        {
            AmazonProductCatalogController controller = new AmazonProductCatalogController();

            // Parent id 0 gives the top level of the Amazon category tree; the name search returns
            // each match with its parent's name.
            IList<Entity> top = controller.GetAmazonCatalog(0);
            int books = top.First(e => e.GetString("name") == "图书").GetInt("id");
            EntityCustom found = Assert.Single(controller.SearchAmazonCatalogByName("小说"));

            Assert.Equal(new[] { "小说", "计算机与互联网" }, controller.GetAmazonCatalog(books).Select(e => e.GetString("name")));
            Assert.Equal("图书", found.GetString("parentName"));
            Assert.Equal("小说", controller.GetAmazonCatalogBySortId(found.GetInt("id")).GetString("name"));
            // A category of sysId 8 is not part of the Amazon tree, so the lookup by sort id gives
            // null.
            Assert.Null(controller.GetAmazonCatalogBySortId(new Entity("sys_sysSort").GetFirstByWhere("sysId=8").GetInt("id")));
        }

        [Fact]
        public void Templates_ListsTheAmazonTemplates_DeletesThem()
        {
            int shopId = NewAmazonShop();
            int tpl = NewAmazonProduct(shopId, "模板", "T1", isTmp: true);
            // A Taobao product is added so the template grid can be seen to list only the Amazon
            // template.
            NewProduct(NewShop(1, "淘宝店"), "淘宝货");
            AmazonProductTplController controller = new AmazonProductTplController();

            NetShop.Common.ExcResult r = Run(controller, "GetBindingGrid", new ProductTplListDTO());
            // DelTmp returns null on success; calling it again for the same template returns an
            // exception, and after the deletion GetSelectedPrdTmpInfo finds nothing for it.
            System.Exception ex = controller.DelTmp(tpl.ToString());

            Assert.Equal(tpl, CommonUtil.DataConvert.ToInt(Assert.Single(((DataTable)r.ResultList[0]).Rows.Cast<DataRow>())["id"]));
            Assert.Null(ex);
            Assert.Empty(controller.GetSelectedPrdTmpInfo(new List<int> { tpl }, 5));
            Assert.NotNull(controller.DelTmp(tpl.ToString()));
        }
    }
}
