/*
 * Tests the QQ buy product controllers against warehouses and items posted through PlatformApi for
 * seller "qq1". NewQQShop registers a shop with two warehouses. NewQQProduct builds an edit DTO
 * the way the edit view would and inserts it, getting one id per sell-property combination with
 * the first id heading the group. The tests then edit, list, delete, enlist and batch-edit through
 * the controllers and check the stored rows with Entity, DbUtil and PlatformApi.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.Client.DTO.QQBuy;
using NetShop.OperateUtil;
using NetShopEngine;
using Xunit;

namespace NetShop.Tests
{
    public class QQBuyProductTests : ProductTestBase
    {
        private static int NewQQShop()
        {
            // The shop's key "qq1" matches the sellerId of the warehouses posted below, which is
            // how GetQQStockInfoList(shopId) finds them (ids 11 and 12).
            int shopId = NewShop(8, "QQ网购店", "qq1");
            PlatformApi.Post("QQBuy", "stockInfos", new { sellerId = "qq1", storeHouseId = 11, storeHouseName = "北京仓" });
            PlatformApi.Post("QQBuy", "stockInfos", new { sellerId = "qq1", storeHouseId = 12, storeHouseName = "上海仓" });
            return shopId;
        }

        private static int SortId
        {
            // This requires a sys_sysSort row with sysId=8, since the GetInt call on a missing row
            // fails. The property is re-queried on every access.
            get { return new Entity("sys_sysSort").GetFirstByWhere("sysId=8").GetInt("id"); }
        }

        /// <summary>
        /// A new product made the way the QQ buy edit view makes one: one product per sell-property
        /// combination, each with its stock per warehouse.
        /// </summary>
        private static List<int> NewQQProduct(int shopId, string name, params string[] combinations)
        {
            QQBuyProductInfoController controller = new QQBuyProductInfoController();
            // Each combination gets one StockInfoDTO per warehouse row, with count 2 and price
            // 3000.
            DataTable houses = controller.GetQQStockInfoList(shopId);
            Entity item = new Entity("qq_item");
            item["name"] = name;
            item["price"] = 30m;
            QQBuyItemEntityDTO view = new QQBuyItemEntityDTO { QQItem = item, ItemDetail = new Entity("sp_itemContent"), PropertyList = new List<PropertyItemDTO>() };
            view.ItemDetail["content"] = "<p>" + name + "</p>";
            // Code joins name and combination, for example "T恤" and "颜色:红" give "T恤颜色:红". When no
            // combinations are given the dictionary is empty, yet the tests still take id [0].
            view.DicStockInfoList = combinations.ToDictionary(c => new QQBuyItemSellPropertyDTO { SellProInfos = c, Code = name + c },
                c => (IList<StockInfoDTO>)houses.Rows.Cast<DataRow>().Select(h => new StockInfoDTO { StockInfoId = DataConvert.ToInt(h["id"]), StockHouseId = DataConvert.ToInt(h["storeHouseId"]), Count = 2, Price = 3000 }).ToList());
            return controller.InsertItem(controller.GetAddQQItemTables(view), shopId, SortId);
        }

        [Fact]
        public void SaveChildItem_SavesTheStockOfTwoWarehouses_ReadBack()
        {
            int shopId = NewQQShop();
            int id = NewQQProduct(shopId, "连衣裙")[0];
            QQBuyProductInfoController controller = new QQBuyProductInfoController();
            QQBuyItemEntityDTO view = controller.GetEditItemViewEntity(id);
            // Indexes 0 and 1 refer to the two warehouses in the order GetEditItemViewEntity
            // returns them.
            view.StockInfoList[0].Count = 5;
            view.StockInfoList[1].Count = 7;
            view.StockInfoList[1].Price = 2500;

            Assert.True(controller.SaveChildItem(controller.GetQQItemTables(view)));

            QQBuyItemEntityDTO read = controller.GetEditItemViewEntity(id);
            // Each expected string is Name:Count:Price for one warehouse as read back.
            Assert.Equal(new[] { "上海仓:7:2500", "北京仓:5:0" }, read.StockInfoList.Select(s => s.Name + ":" + s.Count + ":" + s.Price).ToArray());
            Assert.Equal("<p>连衣裙</p>", read.ItemDetail.GetString("content"));
            Assert.Equal(SortId, read.SysSortId);
        }

        [Fact]
        public void GetEditItemViewEntity_WarehousesWithoutStockTakeTheShopsDefaults_AMissingProductIsNull()
        {
            int shopId = NewQQShop();
            int id = NewQQProduct(shopId, "连衣裙")[0];
            new BaseController().SetUserConfig("NetShopQQ", shopId.ToString(), "EstimateDispatch", "5-7");
            // A third warehouse is posted after the product exists. GetQQStockInfoList then loads
            // it for the shop, and the edit view lists it with Id 0, the selling state and the
            // shop's "5-7" dispatch setting.
            PlatformApi.Post("QQBuy", "stockInfos", new { sellerId = "qq1", storeHouseId = 13, storeHouseName = "广州仓" });
            QQBuyProductInfoController controller = new QQBuyProductInfoController();
            controller.GetQQStockInfoList(shopId);

            QQBuyItemEntityDTO view = controller.GetEditItemViewEntity(id);

            StockInfoDTO added = view.StockInfoList.Last();
            Assert.Equal(new object[] { "广州仓", 0, "STOCK_STATE_SELLING", "5-7" }, new object[] { added.Name, added.Id, added.SaleState, added.EstimateDispatch });
            Assert.Equal(3, view.StockInfoList.Count);
            // An id with no product gives null rather than throwing.
            Assert.Null(controller.GetEditItemViewEntity(404));
        }

        [Fact]
        public void InsertItem_OneProductPerCombination_TheFirstHeadsTheGroup()
        {
            int shopId = NewQQShop();

            List<int> ids = NewQQProduct(shopId, "T恤", "颜色:红", "颜色:白");

            Entity child = new Entity("qq_item").FindByKey(ids[1]);
            Assert.Equal(2, ids.Count);
            Assert.Equal(ids[0], child.GetInt("parentId"));
            // nums is the stock summed over the warehouses: 2 warehouses × count 2 = 4.
            Assert.Equal(4, child.GetInt("nums"));
            Assert.Equal("颜色:白", new QQBuyProductInfoController().GetEditItemViewEntity(ids[1]).QQSellProperty.SellProInfos);
            // The other children of the second item consist of the head alone, and only the head
            // gets an Add list operation.
            Assert.Equal(new[] { ids[0] }, new QQBuyProductInfoController().GetOtherChildItemsList(ids[1]).Select(e => e.GetInt("id")));
            Assert.Equal(1, DbUtil.GetIntBySql("select count(*) from sp_listOperation where itemId={0} and operationType={1}", ids[0], (int)ListOperationEnum.Add));
        }

        [Fact]
        public void GetQQItemTables_SendsLocalPicturesToThePictureSpace_SaveOtherChildItemsSharesThem()
        {
            int shopId = NewQQShop();
            List<int> ids = NewQQProduct(shopId, "T恤", "颜色:红", "颜色:白");
            // The local file is uploaded under files/shopId/itemId/front.jpg and recorded as a
            // relative Images path, while the remote picture is kept as given. The Images folder
            // is deleted at the end of the test.
            string file = Path.Combine(Dir, "front.jpg");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            QQBuyProductInfoController controller = new QQBuyProductInfoController();
            QQBuyItemEntityDTO view = controller.GetEditItemViewEntity(ids[0]);
            view.ItemPictures = new[] { file, "http://img.example/back.jpg" };
            view.ShopSortList = controller.OnSetSellerSort(new List<int> { NewShopSort(shopId, "上衣") }, shopId).ToList();

            QQItemTablesDTO tables = controller.GetQQItemTables(view);
            controller.SaveChildItem(tables);
            // This copies the head's pictures and shop categories onto the second child.
            controller.SaveOtherChildItems(tables, new SaveOtherChildItemsEntityDTO { ChildItemIds = new List<int> { ids[1] } });

            Assert.Equal(new byte[] { 1, 2, 3 }, PlatformApi.SendBytes("GET", PlatformApi.SiteUrl("QQBuy") + "files/" + shopId + "/" + ids[0] + "/front.jpg", null, null));
            Assert.Equal(@"Images\QQBuy\" + shopId + @"\" + ids[0] + @"\front.jpg", new Entity("sp_item").FindByKey(ids[0]).GetString("photo"));
            QQBuyItemEntityDTO other = controller.GetEditItemViewEntity(ids[1]);
            Assert.Equal("http://img.example/back.jpg", other.ItemPictures[1]);
            Assert.Equal("上衣", Assert.Single(other.ShopSortList).GetString("sortName"));
            Directory.Delete(Path.Combine(AppConfig.CurrentDomainDirectory, "Images"), true);
        }

        [Fact]
        public void GetChildProperty_RowsOfTheChildPropertiesOfTheChosenValue()
        {
            int parent = new Entity("sys_sysProperty").GetFirstByWhere("sysId=8 and keys='101'").GetInt("id");
            QQBuyProductInfoController controller = new QQBuyProductInfoController();

            // For value "1", the result is HTML form rows for the child properties of property
            // '101'. A value with no children, or sort id 0, gives an empty string.
            string html = controller.GetChildProperty(SortId, parent, "1");

            Assert.Contains("<label for='prop_", html);
            Assert.Contains("棉含量", html);
            Assert.Contains("<option value='1'>95%以上</option>", html);
            Assert.Equal("", controller.GetChildProperty(SortId, parent, "2"));
            Assert.Equal("", controller.GetChildProperty(0, parent, "1"));
        }

        [Fact]
        public void List_ShowsAChildWithItsParent_DeletesAndRestoresTheGroup()
        {
            int shopId = NewQQShop();
            List<int> ids = NewQQProduct(shopId, "T恤", "颜色:红", "颜色:白");
            QQBuyProductListController controller = new QQBuyProductListController();

            // PageSize is 1, yet two rows come back, because the child is listed with its parent.
            DataTable listed = (DataTable)Run(controller, "GetPrdInfo", new ProductListQuery { ShopId = shopId, PageSize = 1 }).ResultList[0];
            // Deleting the head sends both group members to the recycle bin, and RecItemList on
            // the head restores both.
            Run(controller, "DelItemInfo", new List<int> { ids[0] }, "0", NodeProductStateEnum.All);
            int binned = new Entity("sp_item").CountByWhere("isDelete=1");
            Run(controller, "RecItemList", new List<int> { ids[0] });

            Assert.Equal(2, listed.Rows.Count);
            Assert.Equal(2, binned);
            Assert.Equal(0, new Entity("sp_item").CountByWhere("isDelete=1"));
        }

        [Fact]
        public void DelItemInfo_UploadedGroupIsDeletedOnlineAndHere_AChosenChildAlone()
        {
            int shopId = NewQQShop();
            List<int> ids = NewQQProduct(shopId, "T恤", "颜色:红", "颜色:白");
            List<int> other = NewQQProduct(shopId, "裙子", "颜色:黑", "颜色:灰");
            string key = (string)PlatformApi.Post("QQBuy", "items", new { title = "T恤" })["id"];
            // Giving the head an online key makes the delete in the uploaded state remove the
            // platform item as well as both local rows.
            DbUtil.ExecuteSql("update sp_item set onLineKey={0} where id={1}", key, ids[0]);
            QQBuyProductListController controller = new QQBuyProductListController();

            NetShop.Common.ExcResult r = Run(controller, "DelItemInfo", new List<int> { ids[0] }, "0", NodeProductStateEnum.已上传);
            // Deleting only the second child of the other group with state All flags just that row
            // isDelete=1.
            Run(controller, "DelItemInfo", new List<int> { other[1] }, "0", NodeProductStateEnum.All);

            Assert.Equal(0, r.ResultList[0]);
            Assert.Null(PlatformApi.Get("QQBuy", "items", key));
            Assert.Equal(0, new Entity("sp_item").CountByWhere("id in ({0},{1})", ids[0], ids[1]));
            Assert.Equal(new[] { 0, 1 }, other.Select(id => new Entity("sp_item").FindByKey(id).GetInt("isDelete")));
        }

        [Fact]
        public void EnlistItem_PutsTheWholeGroupOnSale()
        {
            int shopId = NewQQShop();
            List<int> ids = NewQQProduct(shopId, "T恤", "颜色:红", "颜色:白");

            NetShop.Common.ExcResult r = Run(new QQBuyProductListController(), "EnlistItem", new List<int> { ids[0] }, ListOperationEnum.OnSale);

            Assert.Equal(0, r.ResultList[0]);
            // Enlisting the head puts both members of the group on sale.
            Assert.Equal(2, new Entity("sp_item").CountByWhere("state={0}", (int)ProductStateEnum.出售中));
        }

        [Fact]
        public void ChooseShopSort_TheShopsCategories()
        {
            int shopId = NewQQShop();
            NewShopSort(shopId, "上衣");
            // The other shop's category must not appear.
            NewShopSort(NewShop(8, "另一店"), "裤子");

            Assert.Equal(new[] { "上衣" }, new QQBuyChooseShopSortController().GetQQPrecedenceList(shopId).Select(e => e.GetString("sortName")));
        }

        [Fact]
        public void BatchEdit_TitleAndProperty_SavedAndRecorded()
        {
            int shopId = NewQQShop();
            int id = NewQQProduct(shopId, "T恤")[0];
            int property = new Entity("sys_sysProperty").GetFirstByWhere("sysId=8 and keys='101'").GetInt("id");
            QQBatchEditController controller = new QQBatchEditController();
            IList<EntityCustom> infos = controller.GetBatchEditInfo(new List<int> { id }, QQBatchEditTypeEnum.Title);
            infos[0].SetValue("name", "新T恤");

            // ExcText is set before Run.
            controller.ExcText = "保存";
            NetShop.Common.ExcResult title = Run(controller, "Title", infos);
            // Products are grouped under key 8. The missing id 404 comes back in ResultList[1] and
            // makes ExcSuc false, while the real product still stores key "101" and gets one Edit
            // list operation.
            NetShop.Common.ExcResult prop = Run(controller, "Property", new Dictionary<int, IList<int>> { { 8, new List<int> { id, 404 } } },
                new Dictionary<int, IList<EditSortPropertyDTO>> { { 8, new List<EditSortPropertyDTO> { new EditSortPropertyDTO { SortId = SortId, PropertyId = property, Name = "材质", Value = "1" } } } }, shopId);

            Assert.True(title.ExcSuc);
            Assert.Equal("新T恤", new Entity("sp_item").FindByKey(id).GetString("name"));
            Assert.Equal(new List<int> { 404 }, prop.ResultList[1]);
            Assert.False(prop.ExcSuc);
            Assert.Equal("101", new Entity("qq_itemProperty").GetFirstByWhere("itemId={0}", id).GetString("propertyKeys"));
            Assert.Equal(1, DbUtil.GetIntBySql("select count(*) from sp_listOperation where itemId={0} and operationType={1}", id, (int)ListOperationEnum.Edit));
        }
    }
}
