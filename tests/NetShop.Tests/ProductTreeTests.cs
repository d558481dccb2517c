/*
 * Drives the product presenters and the list controller against real database rows, then checks
 * the search tree, category moves and copies, and the refresh of downloaded properties. TreeView
 * stands in for the tree form and collects the node tables the form presenter pushes. Tree links
 * those tables into a SearchResult hierarchy, and getdata_search fills each node with its
 * products. Each test seeds shops, categories and products first, runs the operation through Run,
 * and reads the outcome back through Entity or DbUtil.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataUtil;
using NetShop.OperateUtil;
using NetShopClientIView;
using NetShopClientPresenter;
using NetShopEngine;
using NetShopEngine.Model;
using Xunit;

namespace NetShop.Tests
{
    public class ProductTreeTests : ProductTestBase
    {
        /// <summary>
        /// Records view callbacks instead of drawing them. All four Display*ProductNode methods
        /// append to the one Nodes list, so tables keep the order of the calls.
        /// InitializeProductForm clears that list.
        /// </summary>
        private class TreeView : IProductFormView
        {
            public readonly List<DataTable> Nodes = new List<DataTable>();
            public string Message;
            public void DisplayProductHelper(string url) { Message = url; }
            public void InitializeProductForm() { Nodes.Clear(); }
            public void DisplayOnlineProductNode(ProductNode parentNode, DataTable dtNode) { Nodes.Add(dtNode); }
            public void DisplayLocalProductNode(ProductNode parentNode, DataTable dtNode) { Nodes.Add(dtNode); }
            public void DisplayTemplateProductNode(ProductNode parentNode, DataTable dtNode) { Nodes.Add(dtNode); }
            public void DisplayRecycleBinProductNode(ProductNode parentNode, DataTable dtNode) { Nodes.Add(dtNode); }
            public void DisplayProductTreeView(string message) { Message = message; }
        }

        /// <summary>
        /// The search tree the way the tree form builds it from the presenter's node tables.
        /// </summary>
        private static SearchResult Tree(IEnumerable<DataTable> nodeTables)
        {
            // The nodes returned by the presenter hang off this root: each row whose parentKey is
            // empty becomes a direct child of it.
            SearchResult root = new SearchResult("all", "全部", false);
            Dictionary<string, SearchResult> byKey = new Dictionary<string, SearchResult>();
            foreach (DataRow row in nodeTables.SelectMany(t => t.Rows.Cast<DataRow>()))
            {
                string key = (string)row["key"];
                string parentKey = (string)row["parentKey"];
                // The third constructor argument is true for keys containing an underscore and for
                // "rec". For example, "prd_5" gives true and a plain "online" gives false.
                SearchResult node = new SearchResult(key, (string)row["name"], key.Contains("_") || key == "rec");
                // A parent row must come earlier in the sequence than its children, because byKey
                // is filled only as rows are read; otherwise the lookup throws
                // KeyNotFoundException. A repeated key replaces the dictionary entry, so its later
                // children attach to the newer node.
                node.Parent = parentKey == "" ? root : byKey[parentKey];
                byKey[key] = node;
            }
            // Only the root is returned; every other node is reachable solely through the Parent
            // assignments above.
            return root;
        }

        [Fact]
        public void ProductTree_FindsProductsUnderTheirNodes()
        {
            int localShop = NewShop(0, "本地");
            int shopId = NewShop(1, "淘宝店");
            int sortId = NewShopSort(localShop, "衣服");
            int local = NewProduct(localShop, "本地T恤", shopSorts: new Dictionary<int, string> { { sortId, "衣服" } });
            int online = NewProduct(shopId, "网店T恤");
            // Enlisting the online product before the tree is built is what places it under the
            // node checked later, "search_online_1_" plus the shop id.
            Run(new NetShop.Client.Controller.ProductListController(), "EnlistItem", new List<int> { online }, ListOperationEnum.OnSale);
            TreeView view = new TreeView();
            ProductFormPresenter form = new ProductFormPresenter(view);
            // Initialize empties Nodes and display then refills it, so the order of these two
            // calls matters.
            form.OnInitializeProductForm();
            form.OnDisplayProductTreeView();

            // The filled tree is ResultList[0]. Its node keys carry a "search_" prefix, so "prd_"
            // + sortId is looked up as "search_prd_" + sortId.
            ExcResult r = Run(new ProductQuerySetPresenter(), "getdata_search", Tree(view.Nodes), false, false, 0, "");

            SearchResult tree = (SearchResult)r.ResultList[0];
            Assert.Equal(local, Assert.Single(tree.GetListPrdByKey("search_prd_" + sortId)).GetInt("id"));
            Assert.Equal(online, Assert.Single(tree.GetListPrdByKey("search_online_1_" + shopId)).GetInt("id"));
            // TotalCount on the online branch counts the single enlisted product.
            Assert.Equal(1, tree.Children.Single(c => c.Key == "search_online").TotalCount);
            Assert.DoesNotContain(tree.Children, c => c.Key == "search_rec");
        }

        [Fact]
        public void ProductSearch_WaitingUploadAndRecycleBin()
        {
            int shopId = NewShop(1, "淘宝店");
            int waiting = NewProduct(shopId, "待上传");
            int sent = NewProduct(shopId, "已上传");
            int binned = NewProduct(shopId, "已删除");
            // Marking one item as uploaded and moving another to the recycle bin leaves only the
            // waiting product for the shop node in the first search.
            DbUtil.ExecuteSql("update sp_listOperation set isUpload=1 where itemId={0}", sent);
            Run(new NetShop.Client.Controller.ProductListController(), "DelItemInfo", new List<int> { binned }, "0", NodeProductStateEnum.All, false);
            SearchResult root = new SearchResult("all", "全部", false);
            // The nodes are built by hand here rather than taken from the presenter, and are
            // linked only by setting Parent.
            new SearchResult("online_0_" + shopId, "淘宝店", true).Parent = root;
            new SearchResult("rec", "回收站", true).Parent = root;

            SearchResult tree = (SearchResult)Run(new ProductQuerySetPresenter(), "getdata_search", root, true, false, 0, "").ResultList[0];
            Assert.Equal(new[] { waiting }, tree.GetListPrdByKey("search_online_0_" + shopId).Select(e => e.GetInt("id")));
            // With these arguments the recycle-bin node has no list. The second search passes a
            // where fragment starting with " and", restricted to the shop, and that search returns
            // the binned product.
            Assert.Null(tree.GetListPrdByKey("search_rec"));

            root = new SearchResult("all", "全部", false);
            new SearchResult("rec", "回收站", true).Parent = root;
            tree = (SearchResult)Run(new ProductQuerySetPresenter(), "getdata_search", root, false, false, 0, " and shopId in (" + shopId + ")").ResultList[0];
            Assert.Equal(binned, Assert.Single(tree.GetListPrdByKey("search_rec")).GetInt("id"));
        }

        [Fact]
        public void ProductOpeDesChoose_MovesAndCopiesIntoAnotherCategory()
        {
            int localShop = NewShop(0, "本地");
            int a = NewShopSort(localShop, "A"), b = NewShopSort(localShop, "B");
            int id = NewProduct(localShop, "T恤", content: "<p>棉</p>", shopSorts: new Dictionary<int, string> { { a, "A" } });
            // The product is loaded once, and that same entity is passed to both the move and the
            // copy.
            Entity product = new Entity("prd_product").FindByKey(id);

            // This moves the product from category a to category b inside the local shop and
            // passes the target name "B".
            ExcResult move = Run(new ProductOpeDesChoosePresenter(), "product_move", new List<Entity> { product }, b, 0, localShop, a, "B");
            Assert.True(move.ExcSuc);
            Assert.Equal(b, new Entity("prd_product").FindByKey(id).GetInt("localSortId"));

            // A copy with the trailing 1 yields a row flagged isProductTpl=1 that keeps category a
            // and the HTML content.
            ExcResult copy = Run(new ProductOpeDesChoosePresenter(), "product_copy", new List<Entity> { product }, a, 1);
            Assert.True(copy.ExcSuc);
            Entity tpl = new Entity("prd_product").GetFirstByWhere("isProductTpl=1");
            Assert.Equal(a, tpl.GetInt("localSortId"));
            Assert.Equal("<p>棉</p>", tpl.GetString("content"));
        }

        [Fact]
        public void ProductOpeDesChoose_AMoveFromAnotherShopLeavesThatShopsCategories()
        {
            int localShop = NewShop(0, "本地"), shopId = NewShop(1, "淘宝店");
            int scarf = NewShopSort(localShop, "本地围巾"), women = NewShopSort(shopId, "女装");
            int a = NewProduct(shopId, "T恤", shopSorts: new Dictionary<int, string> { { women, "女装" } });
            int b = NewProduct(shopId, "围巾", shopSorts: new Dictionary<int, string> { { women, "女装" } });

            // Moving to target 0 ("未分类") empties the item's shopSortIds, while moving into the
            // local category stores that category id as a string. Both moves leave the source
            // shop's "女装" category off the items.
            Run(new ProductOpeDesChoosePresenter(), "product_move", new List<Entity> { new Entity("prd_product").FindByKey(a) }, 0, 1, localShop, 0, "未分类");
            Run(new ProductOpeDesChoosePresenter(), "product_move", new List<Entity> { new Entity("prd_product").FindByKey(b) }, scarf, 0, localShop, 0, "本地围巾");

            Assert.Null(new Entity("sp_item").FindByKey(a).GetString("shopSortIds"));
            Assert.Equal(scarf.ToString(), new Entity("sp_item").FindByKey(b).GetString("shopSortIds"));
        }

        [Fact]
        public void ProductOpeDesChoose_AFailedProductIsRolledBackAlone()
        {
            int localShop = NewShop(0, "本地");
            int b = NewShopSort(localShop, "B");
            int id = NewProduct(localShop, "T恤");
            // Id 999 is never inserted, so only this entity fails.
            Entity missing = new Entity("prd_product");
            missing["id"] = 999;

            ExcResult r = Run(new ProductOpeDesChoosePresenter(), "product_copy", new List<Entity> { missing, new Entity("prd_product").FindByKey(id) }, b, 0);

            Assert.False(r.ExcSuc);
            // The error message counts the failures, ResultList holds only the failed entity, and
            // the valid product is still copied into b.
            Assert.Equal("共有1个商品复制失败", r.Ex.Message);
            Assert.Same(missing, Assert.Single(r.ResultList));
            Assert.Equal(1, DbUtil.GetIntBySql("select count(*) from sp_item where shopSortIds={0}", b.ToString()));
        }

        [Fact]
        public void UpdatePropertyInfo_ADownloadedCategoryOfTheProductIsOfferedOncePerRun()
        {
            int shopId = NewShop(1, "淘宝店");
            // The download record has both states set to 1 and was last updated three days ago, so
            // the product's category is reported as needing a property update.
            int sortId = Insert("sys_sysSort", "sysId", 1);
            Insert("sys_downloadPropertyInfo", "sortId", sortId, "downloadState", 1, "updateState", 1, "latestUpdateTime", DateTime.Now.AddDays(-3));
            int id = NewProduct(shopId, "T恤");
            DbUtil.ExecuteSql("update sp_item set spSortId={0} where id={1}", sortId, id);
            // This posts the property that update_propertyinfo pulls into sys_sysProperty for the
            // category.
            PlatformApi.Post("Taobao", "properties", new { sortId = sortId, name = "颜色" });
            ProductListPresenter presenter = new ProductListPresenter();

            IList<EntityCustom> stale = presenter.GetSortsWhereNeedUpdateProperty(id.ToString());
            Run(presenter, "update_propertyinfo", stale);

            Assert.Equal(sortId, Assert.Single(stale).GetInt("sortid"));
            Assert.Equal("颜色", DbUtil.GetStringBySql("select name from sys_sysProperty where sortId={0}", sortId));
            // After one update run, the same query offers nothing.
            Assert.Empty(presenter.GetSortsWhereNeedUpdateProperty(id.ToString()));
        }
    }
}
