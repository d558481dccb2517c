using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShopClientIView;
using NetShopClientPresenter;
using NetShopEngine;
using Xunit;

namespace NetShop.Tests
{
    public class CheckTests : ProductTestBase
    {
        /// <summary>
        /// The address of a picture the stand-in server holds.
        /// </summary>
        private string GoodPic(string name = "a.jpg")
        {
            // Uploads the six bytes "GIF89a" under this name first, so the returned address
            // resolves; the download test later compares the saved file with these bytes, and the
            // name's extension becomes the saved file's.
            PlatformApi.SendBytes("POST", Server.BaseUrl + "taobao/files/pic/" + name, Encoding.ASCII.GetBytes("GIF89a"), "image/gif");
            return Server.BaseUrl + "taobao/files/pic/" + name;
        }

        private string MissingPic
        {
            // No test uploads this name, so its pictures end in state 2 (missing).
            get { return Server.BaseUrl + "taobao/files/pic/missing.jpg"; }
        }

        private static int[] PicStates(int productId)
        {
            // Ordered by picIndex, so the array follows the order of the img tags in the
            // description; it is empty when the product has no rows, as after DelDetail.
            return DbUtil.FindDtBySql("select pictureState from chk_productPic where productId={0} order by picIndex", productId)
                .Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])).ToArray();
        }

        /// <summary>
        /// A product every platform accepts: category, location and a picture set.
        /// </summary>
        private static int CompleteProduct(int shopId, string name, string code, string content = "<p>desc</p>")
        {
            // Category, location and a main-picture row are the three fields whose absence the
            // incomplete-product test reports.
            int id = NewProduct(shopId, name, code, content);
            DbUtil.ExecuteSql("update sp_item set spSortId=5, province='浙江省' where id={0}", id);
            DbUtil.ExecuteSql("insert into sp_pictures (itemId, localPath, picIndex) values ({0}, 'img\\1.jpg', 0)", id);
            return id;
        }

        /// <summary>
        /// Runs the batch check and returns its messages once it has ended.
        /// </summary>
        private static List<ProductCheckDTO> RunBatch(CheckProductWayController controller, int type, int checkType, IList<CheckFiterDTO> chosen, Action<ProductCheckDTO> onMessage = null)
        {
            // Messages come from the worker, so the list is locked while adding.
            List<ProductCheckDTO> messages = new List<ProductCheckDTO>();
            ManualResetEvent ended = new ManualResetEvent(false);
            controller.MessageSend += (s, e) =>
            {
                lock (messages) messages.Add(e.productCheckDTO);
                if (onMessage != null) onMessage(e.productCheckDTO);
                // Types 4 and 5 end the run; the failure and stop tests both end with type 4.
                if (e.productCheckDTO.Type == 4 || e.productCheckDTO.Type == 5) ended.Set();
            };
            // type picks what to check: type 0 finds duplicates, missing pictures and incomplete
            // products, and type 2 is used where only picture states are inspected.
            controller.MyProductCheck(new BackgroundWorker(), type, checkType, chosen);
            // A run that never sends an ending message fails the test after a minute instead of
            // hanging.
            Assert.True(ended.WaitOne(60000));
            return messages;
        }

        private static ProductCheckDTO CheckOne(int productId)
        {
            CheckOneProductWayController controller = new CheckOneProductWayController();
            ProductCheckDTO last = null;
            ManualResetEvent ended = new ManualResetEvent(false);
            controller.MessageSend += (s, e) =>
            {
                // Each message overwrites the last one, so the message returned is the ending one.
                last = e.productCheckDTO;
                if (last.Type == (int)ProductCheckType.CheckBusinessSuccess || last.Type == (int)ProductCheckType.CheckBusinessStop) ended.Set();
            };
            controller.MyProductCheck(new BackgroundWorker(), productId.ToString());
            Assert.True(ended.WaitOne(30000));
            return last;
        }

        #region one product
        [Fact]
        public void CheckOneProduct_OneGoodOneMissingPicture_SavesStates1And2()
        {
            int shopId = NewShop(1, "淘宝店");
            int id = NewProduct(shopId, "T恤", "A1", "<p><img src=\"" + GoodPic() + "\"><img src=\"" + MissingPic + "\"></p>");

            // The description holds one good and one missing picture, yet the single check reports
            // completion; the flaws go to the table.
            Assert.Equal("检测已完成", CheckOne(id).ProductMessage);

            // States follow tag order: the good picture first (1), the missing one second (2).
            Assert.Equal(new[] { 1, 2 }, PicStates(id));
        }

        [Fact]
        public void CheckOneProductAndBatchCheck_TheDescriptionsCantBeRead_EndWithTheErrorNotCompleted()
        {
            int id = NewProduct(NewShop(1, "淘宝店"), "T恤", "A1", "<img src=\"" + MissingPic + "\">");
            // With the description table gone, reading descriptions fails, and both kinds of check
            // must end with a failure message rather than a completion.
            DbUtil.ExecuteSql("drop table sp_itemContent");

            ProductCheckDTO one = CheckOne(id);
            // A fresh controller on the same broken database, so both ways meet the missing table.
            ProductCheckDTO batch = RunBatch(new CheckProductWayController(), 2, 0, null).Last();

            Assert.Equal((int)ProductCheckType.CheckBusinessStop, one.Type);
            Assert.StartsWith("检测失败：", one.ProductMessage);
            Assert.Equal(4, batch.Type);
            Assert.StartsWith("检测失败：", batch.Message);
        }

        [Fact]
        public void RemoveUselessPictures_RemovesTheMissingPictureOnly()
        {
            int shopId = NewShop(1, "淘宝店");
            string good = "<img src=\"" + GoodPic() + "\">";
            string content = "<p>" + good + "<img src='" + MissingPic + "' /></p>";
            int id = NewProduct(shopId, "T恤", "A1", content);
            int removed;

            // The content is passed in; removed counts the img tags taken out.
            new CheckOneProductWayController().RemoveUselessPictures(id, content, out removed);

            Assert.Equal(1, removed);
            // The stored description keeps the good tag exactly, and loses the single-quoted,
            // self-closing tag together with its trailing slash.
            Assert.Equal("<p>" + good + "</p>", new ProductDetailController().GetContent(false, id));
        }

        [Fact]
        public void DownloadPicture_SavesTheFileAndPointsTheDescriptionAtIt()
        {
            CheckOneProductWayController controller = new CheckOneProductWayController();
            string url = GoodPic("b.png");
            string tag = "<img src=\"" + url + "\">";
            string content = "<p>" + tag + "</p>";
            string folder = Path.Combine(Dir, "pics");
            int timeOut = 0;

            // The test never creates the folder, so the call must create it; "1" is the file's
            // base name and the extension comes from the address.
            Assert.True(controller.DownloadPicture(ref content, tag, folder, "1", true, ref timeOut));

            string file = Path.Combine(folder, "1.png");
            Assert.Equal("GIF89a", File.ReadAllText(file));
            Assert.Equal("<p><img src=\"file:///" + file.Replace('\\', '/') + "\"></p>", content);
            // A picture the server lacks gives false.
            Assert.False(controller.DownloadPicture(ref content, "<img src=\"" + MissingPic + "\">", folder, "2", true, ref timeOut));
        }

        [Fact]
        public void DownloadPicture_AFileOfThatNameThere_SavesUnderANewName()
        {
            string tag = "<img src=\"" + GoodPic("b.png") + "\">";
            string content = tag;
            string folder = Path.Combine(Dir, "pics");
            Directory.CreateDirectory(folder);
            // A file of the target name is already there, so the download must not overwrite it.
            File.WriteAllText(Path.Combine(folder, "1.png"), "old");
            int timeOut = 0;

            Assert.True(new CheckOneProductWayController().DownloadPicture(ref content, tag, folder, "1", true, ref timeOut));

            // The new file takes the base name plus "(1)" before the extension.
            Assert.Equal("GIF89a", File.ReadAllText(Path.Combine(folder, "1(1).png")));
        }

        [Fact]
        public void CheckPrdComplete_ProductWithoutDescriptionRow_IsFoundAndSaved()
        {
            int id = CompleteProduct(NewShop(1, "淘宝店"), "T恤", "A1");
            // With the description row deleted, the product is loaded but has no description.
            DbUtil.ExecuteSql("delete from sp_itemContent where itemId={0}", id);
            CheckOneCompleteWayController controller = new CheckOneCompleteWayController();
            IList<Entity> products = null, contents = null, shops = null, amazon = null, warranty = null, warnings = null, keyWords = null;
            Dictionary<int, Dictionary<int, string>> pictures = null;
            // The lists come back through ref; pictures is keyed by product id.
            controller.GetEntitysForPrd(new List<int> { id }, ref products, ref contents, ref pictures, ref shops, ref amazon, ref warranty, ref warnings, ref keyWords);

            // CheckPrdComplete both returns the reason and stores it as an invalid row; the four
            // nulls are the Amazon details, not needed for this shop.
            Assert.Equal("描述未填写", controller.CheckPrdComplete(products[0], contents, pictures[id], shops, null, null, null, null));
            Assert.Equal("描述未填写", DbUtil.GetStringBySql("select invalidReason from chk_productComplete where id={0} and valid=0", id));
        }

        [Fact]
        public void CheckPrdComplete_ProductMissingFields_IsFoundAndSaved_AFixedOneIsSavedValid()
        {
            int shopId = NewShop(1, "淘宝店");
            int bad = NewProduct(shopId, "T恤", "A1");
            int good = CompleteProduct(shopId, "长裤", "A2");
            CheckOneCompleteWayController controller = new CheckOneCompleteWayController();
            IList<Entity> products = null, contents = null, shops = null, amazon = null, warranty = null, warnings = null, keyWords = null;
            Dictionary<int, Dictionary<int, string>> pictures = null;
            controller.GetEntitysForPrd(new List<int> { bad, good }, ref products, ref contents, ref pictures, ref shops, ref amazon, ref warranty, ref warnings, ref keyWords);

            // An empty picture dictionary makes the main picture count as missing.
            string reason = controller.CheckPrdComplete(products[0], contents, new Dictionary<int, string>(), shops, null, null, null, null);
            string none = controller.CheckPrdComplete(products[1], contents, pictures[good], shops, null, null, null, null);

            // Reasons are joined with commas and no spaces, in this order.
            Assert.Equal("主图未上传,类目未选择,所在地未填写", reason);
            // A complete product yields the empty string, and its row is still stored, with
            // valid=1.
            Assert.Equal("", none);
            // Counts the incomplete products among the two calls.
            Assert.Equal(1, controller.isUnablePrdComplete);
            Assert.Equal(reason, DbUtil.GetStringBySql("select invalidReason from chk_productComplete where id={0} and valid=0", bad));
            Assert.Equal(1, DbUtil.GetIntBySql("select valid from chk_productComplete where id={0}", good));
        }

        [Fact]
        public void CheckPrdComplete_AmazonNeedsItsDetailsAndKeywords_TheLocalShopNothing()
        {
            int amazonShop = NewShop(5, "亚马逊店");
            int localShop = NewShop(0, "本地");
            int amazonItem = NewProduct(amazonShop, "包", "B1");
            // A blank name and an empty description, yet the local shop asks for nothing, so the
            // product still passes.
            int localItem = NewProduct(localShop, " ", "L1", "");
            CheckOneCompleteWayController controller = new CheckOneCompleteWayController();
            Func<int, string> check = id =>
            {
                IList<Entity> products = null, contents = null, shops = null, amazon = null, warranty = null, warnings = null, keyWords = null;
                Dictionary<int, Dictionary<int, string>> pictures = null;
                controller.GetEntitysForPrd(new List<int> { id }, ref products, ref contents, ref pictures, ref shops, ref amazon, ref warranty, ref warnings, ref keyWords);
                // FirstOrDefault gives null when the product has no row in the Amazon tables.
                return controller.CheckPrdComplete(products[0], contents, new Dictionary<int, string>(), shops,
                    amazon.FirstOrDefault(), warranty.FirstOrDefault(), warnings.FirstOrDefault(), keyWords.FirstOrDefault());
            };

            Assert.Equal("亚马逊商品信息未填写,搜索关键字未填写", check(amazonItem));
            // Bare rows holding only the item id are enough to clear both Amazon reasons.
            DbUtil.ExecuteSql("insert into amazon_sp_item (itemId) values ({0})", amazonItem);
            DbUtil.ExecuteSql("insert into amazon_sp_itemKeyWords (itemId) values ({0})", amazonItem);
            Assert.Equal("", check(amazonItem));
            Assert.Equal("", check(localItem));
        }
        #endregion

        #region batch check
        [Fact]
        public void BatchCheck_AllProducts_FindsTheDuplicatesTheMissingPictureAndTheIncompleteProduct()
        {
            int shopId = NewShop(1, "淘宝店");
            int first = CompleteProduct(shopId, "T恤", "A1", "<img src=\"" + GoodPic() + "\">");
            int second = CompleteProduct(shopId, "T恤", "A2");
            int broken = CompleteProduct(shopId, "长裤", "A3", "<img src=\"" + MissingPic + "\">");
            int incomplete = NewProduct(shopId, "短裤", "A4");

            List<ProductCheckDTO> messages = RunBatch(new CheckProductWayController(), 0, 0, null);

            Assert.Equal("全部检测已完成", messages.Last().Message);
            DataTable groups = new DataTable();
            // Groups of same-named products found by checkType 0.
            new SameNameController().GetCheckSameNameInfo("", 0, ref groups, 2);
            // Only the two T恤 products share a name, so theirs is the only group.
            Assert.Equal("T恤", groups.Rows.Cast<DataRow>().Single()["name"]);
            DataTable products = new DataTable();
            new SameNameController().GetCheckSameNameInfoByID(groups.Rows[0]["id"].ToString(), ref products);
            Assert.Equal(new[] { first, second }, products.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["productId"])));
            Assert.Equal(new[] { 1 }, PicStates(first));
            Assert.Equal(new[] { 2 }, PicStates(broken));
            // Only the product lacking fields gets a row, and the count of 1 shows the batch
            // stores no rows for complete products, unlike CheckPrdComplete.
            Assert.Equal(incomplete, DbUtil.GetIntBySql("select id from chk_productComplete where valid=0 and checkType=0"));
            Assert.Equal(1, DbUtil.GetIntBySql("select count(*) from chk_productComplete"));
        }

        [Fact]
        public void BatchCheck_ChosenProducts_KeepsOnlyTheirDuplicatesAndChecksOnlyThem()
        {
            int shopId = NewShop(1, "淘宝店");
            // The chosen product shares its name with an unchosen one; two unchosen products share
            // code B1, and 袜子 is incomplete but not chosen.
            int chosen = CompleteProduct(shopId, "T恤", "A1");
            CompleteProduct(shopId, "T恤", "A2");
            CompleteProduct(shopId, "长裤", "B1");
            CompleteProduct(shopId, "短裤", "B1");
            NewProduct(shopId, "袜子", "C1");
            IList<CheckFiterDTO> chosenList = new List<CheckFiterDTO> { new CheckFiterDTO { ShopId = shopId, ListIds = new List<int> { chosen } } };

            // Type 3 then type 1, both with checkType 1, limited to the chosen list.
            RunBatch(new CheckProductWayController(), 3, 1, chosenList);
            RunBatch(new CheckProductWayController(), 1, 1, chosenList);

            DataTable groups = new DataTable();
            new SameNameController().GetCheckSameNameInfo("", 1, ref groups, 2);
            // The group keeps the unchosen partner of the chosen product, while the B1 pair, with
            // no chosen member, is absent.
            Assert.Equal("T恤", groups.Rows.Cast<DataRow>().Single()["name"]);
            // The incomplete 袜子 was not chosen, so it left no row.
            Assert.Equal(0, DbUtil.GetIntBySql("select count(*) from chk_productComplete"));
        }

        [Fact]
        public void BatchCheck_PictureStates_1Normal_2Missing_3UnquotedSrc_4NoSrc()
        {
            int shopId = NewShop(1, "淘宝店");
            // Four tags: double-quoted good src, upper-case IMG with a newline and a single-quoted
            // missing src, an unquoted src, and no src.
            int id = NewProduct(shopId, "T恤", "A1", "<img src=\"" + GoodPic() + "\"><IMG\nsrc='" + MissingPic + "'><img src=" + GoodPic() + "><img alt=\"x\">");

            List<ProductCheckDTO> messages = RunBatch(new CheckProductWayController(), 2, 0, null);

            Assert.Equal(new[] { 1, 2, 3, 4 }, PicStates(id));
            // The three pictures not in state 1 are counted as unable.
            Assert.Equal(3, messages.Last().IsUnableNum);
        }

        [Fact]
        public void BatchCheck_Stop_EndsTheRunAndKeepsWhatWasChecked()
        {
            int shopId = NewShop(1, "淘宝店");
            for (int i = 0; i < 20; i++) NewProduct(shopId, "商品" + i, "A" + i, "<img src=\"" + MissingPic + "\">");
            CheckProductWayController controller = new CheckProductWayController();

            // Stops once a progress message (type 2) reports at least two unable pictures; each
            // product has one missing picture.
            List<ProductCheckDTO> messages = RunBatch(controller, 2, 0, null, m => { if (m.Type == 2 && m.IsUnableNum >= 2) controller.Stop(true); });

            Assert.Contains(messages, m => m.Type == 4 && m.Message == "检测已中止");
            // At least the two reported products are kept, and the run ended before the twentieth.
            Assert.InRange(DbUtil.GetIntBySql("select count(*) from chk_productPic"), 2, 19);
        }

        [Fact]
        public void ImgTagPattern_FindsEveryImgTagOfTheDecodedDescription()
        {
            // Holds upper case with a newline, a self-closing tag, <imgs> and <image> that must
            // not match, and an HTML-encoded tag.
            string content = "<p><IMG\nalt=x SRC='a.jpg'><img src=\"b.jpg\"/><imgs><image src=\"c.jpg\">&lt;img src=&quot;d.jpg&quot;&gt;</p>";

            string[] tags = new CheckOneProductWayController().GetMatchPic(content).Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value).ToArray();

            // The encoded tag is decoded before matching and comes back as decoded text.
            Assert.Equal(new[] { "<IMG\nalt=x SRC='a.jpg'>", "<img src=\"b.jpg\"/>", "<img src=\"d.jpg\">" }, tags);
        }
        #endregion

        #region results
        /// <summary>
        /// Records what the presenters hand to each view callback, so tests can assert it; one
        /// instance serves all three view interfaces.
        /// </summary>
        private class Views : ICheckCompleteRsltView, ICheckPicRsltView, ICheckPicInfoRsltView
        {
            public IList<EntityCustom> Rows;
            public int Total;
            public DataTable Table, Shops, Counts;
            public IList<Entity> Pictures;
            public Entity Product;
            public bool Deleted;

            public void AfterGridViewBing(IList<EntityCustom> drList, int totalPage) { Rows = drList; Total = totalPage; }
            public void AfterDelCompleteById(bool result) { Deleted = result; }
            public void GridViewShopBind(DataTable dtShop, DataTable dtPic) { Shops = dtShop; Counts = dtPic; }
            public void GridViewDacilitatorBind(DataTable dt, int count) { Table = dt; Total = count; }
            public void BindShop(DataTable dt) { Shops = dt; }
            public void GridViewBind(int count, DataTable dt) { Total = count; Table = dt; }
            public void AfterGetProductInfo(IList<Entity> enlist) { Pictures = enlist; }
            public void AfterGetProductInfo(Entity ent, IList<Entity> enlist, string prd_id, int index) { Product = ent; Pictures = enlist; }
            public void AfterDelDetail(bool result, int index) { Deleted = result; }
        }

        private static void SaveIncomplete(int productId, string name, int shopId, int checkType = 0)
        {
            // Writes a result straight through the service, with a fixed reason, bypassing any
            // check.
            new NetShop.Client.Service.ProductCheckService().SaveProductComplete(new[] { new ProductCheckCompleteDTO { ProductId = productId, ProductName = name, ShopId = shopId, InvalidReason = "类目未选择" } }, checkType);
        }

        [Fact]
        public void CompleteResults_ByShopCategoryAndCheck_WithStateAndPage_ThenPagedAndDeleted()
        {
            int shopId = NewShop(1, "淘宝店");
            int sortId = NewShopSort(shopId, "上衣");
            int inSort = NewProduct(shopId, "T恤", "A1", shopSorts: new Dictionary<int, string> { { sortId, "上衣" } });
            int other = NewProduct(shopId, "长裤", "A2");
            int chosen = NewProduct(shopId, "短裤", "A3");
            DbUtil.ExecuteSql("update sp_item set state=2, onLineKey='88' where id={0}", inSort);
            SaveIncomplete(inSort, "T恤", shopId);
            SaveIncomplete(other, "长裤", shopId);
            SaveIncomplete(chosen, "短裤", shopId, 1);

            // Filtered by shop, category and checkType 0: the other product has no category, and
            // the chosen one was saved under checkType 1.
            EntityCustom row = new CompleteController().GetCheckCompleteInfo(shopId.ToString(), sortId.ToString(), 0).Single();

            Assert.Equal(inSort, row.GetInt("id"));
            Assert.Equal(2, row.GetInt("state"));
            Assert.Equal(Server.BaseUrl + "taobao/store/items/88", row.GetString("showUrl"));
            Views view = new Views();
            CheckCompleteRsltPresenter presenter = new CheckCompleteRsltPresenter(view);
            presenter.GetCheckCompleteInfo(2, 2);
            // Total is the page count the presenter passes to AfterGridViewBing.
            Assert.Equal(2, view.Total);
            Assert.Equal("短裤", view.Rows.Single().GetString("name"));
            presenter.DelCompleteById(chosen.ToString());
            Assert.True(view.Deleted);
            // The row is already gone, so a second delete returns false.
            Assert.False(new CompleteController().DelCompleteById(chosen.ToString()));
        }

        [Fact]
        public void PictureResults_PerShopPerProductAndPerPicture_ThenDeleted()
        {
            int shopId = NewShop(1, "淘宝店");
            int otherShop = NewShop(2, "拍拍店");
            int a = NewProduct(shopId, "T恤", "A1");
            int b = NewProduct(otherShop, "长裤", "A2");
            int fine = NewProduct(shopId, "短裤", "A3");
            // One array per product; the states are set directly, not checked.
            new NetShop.Client.Service.ProductCheckService().SaveProductPicInfo(new[]
            {
                new[] { Pic(a, "T恤", 1), Pic(a, "T恤", 2), Pic(a, "T恤", 4) },
                new[] { Pic(b, "长裤", 3) },
                new[] { Pic(fine, "短裤", 1) },
            });
            Views view = new Views();

            new CheckPicRsltPresenter(view).GetPicOfShop();
            // The other shop's single picture is in state 3, counted as unable.
            Assert.Equal(1, view.Counts.Select("shopId=" + otherShop).Single()["unableCount"]);
            DataTable dt = new DataTable();
            new ImageInfoController().GetCheckPicInfo(shopId.ToString(), ref dt);
            // One row only: the product with just a normal picture is left out, and the 2 counts
            // the states 2 and 4.
            Assert.Equal(2, Convert.ToInt32(dt.Rows.Cast<DataRow>().Single()["unableCount"]));
            CheckPicInfoRsltPresenter presenter = new CheckPicInfoRsltPresenter(view);
            // The filter text is in both trouser names, yet the count is 1; the other matching
            // product has only a normal picture.
            presenter.GetCheckPicInfo(1, 10, "", "裤");
            Assert.Equal(1, view.Total);
            presenter.GetProductInfo(a.ToString(), 2, 0);
            Assert.Equal("T恤", view.Product.GetString("name"));
            // The product's pictures include its normal one.
            Assert.Equal(new[] { 1, 2, 4 }, view.Pictures.Select(p => p.GetInt("pictureState")));
            presenter.DelDetail(a.ToString(), 0);
            Assert.True(view.Deleted);
            // DelDetail removes every picture row of the product.
            Assert.Empty(PicStates(a));
        }

        private static ProductCheckPicUrlDTO Pic(int productId, string name, int state)
        {
            return new ProductCheckPicUrlDTO { ProductId = productId, ProductName = name, PictureState = state };
        }

        [Fact]
        public void ProductCheckPresenter_PagesTheStoredResultsWithTheirParts_AndACorrectedOneLeavesThem()
        {
            int shopId = NewShop(1, "淘宝店");
            int first = NewProduct(shopId, "T恤", "A1");
            int second = NewProduct(shopId, "长裤", "A2");
            DbUtil.ExecuteSql("update sp_item set shipWay='2' where id={0}", second);
            // Gives the second product a ship way and a property, so the detail tables have
            // something to return.
            DbUtil.ExecuteSql("insert into sp_property (itemId, sysId, propertyId, name, value) values ({0}, 1, 7, '颜色', '红')", second);
            ProductCheckPresenter presenter = new ProductCheckPresenter();
            presenter.SaveProductComplete(new List<NetShopClientDTO.ProductCheckCompleteDTO>
            {
                new NetShopClientDTO.ProductCheckCompleteDTO { ProductId = first, ProductName = "T恤", ShopId = shopId, InvalidReason = "类目未选择" },
                new NetShopClientDTO.ProductCheckCompleteDTO { ProductId = second, ProductName = "长裤", ShopId = shopId, InvalidReason = "类目未选择" },
            });
            DataTable product = null, property = null, sysSort = null, online = null, sysProperty = null, ship = null;

            // Page 2 with one row per page is the second product.
            presenter.GetProductData(2, 1, ref product, ref property, ref sysSort, ref online);
            presenter.GetSysProperty(ref sysProperty, ref ship);

            Assert.Equal("长裤", product.Rows[0]["name"]);
            Assert.Equal("红", property.Rows.Cast<DataRow>().Single()["value"]);
            Assert.Equal(second, Convert.ToInt32(online.Rows.Cast<DataRow>().Single()["productId"]));
            // The ship table maps the stored value to its display name.
            Assert.Equal("买家承担运费", ship.Select("value='" + product.Rows[0]["shipWay"] + "'").Single()["name"]);
            // Saving the product as valid takes it out of the stored results, so page 2 comes back
            // empty.
            presenter.SaveAnyProductComplete(new NetShopClientDTO.ProductCheckCompleteDTO { ProductId = second, ProductName = "长裤", ShopId = shopId, Valid = 1 });
            presenter.GetProductData(2, 1, ref product, ref property, ref sysSort, ref online);
            Assert.Equal(0, product.Rows.Count);
        }
        #endregion
    }
}
