/*
 * Covers two features through their controllers, presenters and recording views: find-and-replace
 * in product descriptions, and the same-name duplicate check. Description tests load products into
 * `EditDescriptionController`, search or replace, and save through `EditDescriptionViewPresenter`.
 * Same-name tests build `chk_sameName` groups directly, then delete or merge duplicates through
 * `SameNameController` and `CheckSameNameRsltPresenter`. Deleted products are marked with
 * `isDelete` rather than removed, which is why `Left` filters on that column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using Xunit;

namespace NetShop.Tests
{
    public class DescriptionAndSameNameTests : ProductTestBase
    {
        /// <summary>
        /// `Show` raises Load without a null check, so the presenter must be constructed, and must
        /// subscribe, before `Show` is called.
        /// </summary>
        private class DescriptionView : IEditDescriptionView
        {
            public event EventHandler Load;
            public List<EditDescriptionDTO> List;
            public void SetProductList(List<EditDescriptionDTO> list) { List = list; }
            public void Show() { Load(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Stores whatever the presenter passes back, so tests can read the groups, products,
        /// pictures and current product.
        /// </summary>
        private class SameNameView : ICheckSameNameRsltView
        {
            public DataTable Groups;
            public int Total;
            public DataTable Products;
            public DataTable Pictures;
            public Entity Product;
            public void AfterGridViewBing(DataTable data, int total) { Groups = data; Total = total; }
            public void AfterSameNameGridViewBing(DataTable products, DataTable historyImg) { Products = products; Pictures = historyImg; }
            public void AfterMergeData(Entity product) { Product = product; }
            public void AfterGetProductInfo(Entity product, string prdId) { Product = product; }
        }

        private static string Content(int id)
        {
            // Reads the stored description of product id, passing false as the first argument.
            return new ProductBaseController().GetContent(false, id);
        }

        [Fact]
        public void EditDescription_ReplacesTheWordWhereItStands_AndLeavesTheOtherDescription()
        {
            int shopId = NewShop(1, "淘宝店");
            List<int> ids = new List<int> { NewProduct(shopId, "A", content: "<p>纯棉T恤</p>"), NewProduct(shopId, "B", content: "<p>真丝</p>") };
            IList<EntityCustom> list = new EditDescriptionController().GetEditContentList(ids, 1);
            DescriptionView view = new DescriptionView();
            EditDescriptionViewPresenter presenter = new EditDescriptionViewPresenter(view, ids);
            view.Show();

            // The replace writes results into the entities' TmpDescription; the next line copies
            // them into the view's DTOs, which are separate objects and are what `BeginExc` saves.
            new EditDescriptionController(list).ExeFindReplace(false, false, false, false, "纯棉", "全棉");
            foreach (EditDescriptionDTO dto in view.List) dto.TmpDescription = list.First(e => e.GetInt("id") == dto.Id).GetString("TmpDescription");
            presenter.BeginExc(new object[] { view.List });

            Assert.True(presenter.ExcResult.ExcSuc);
            Assert.Equal("<p>全棉T恤</p>", Content(ids[0]));
            Assert.Equal("<p>真丝</p>", Content(ids[1]));
        }

        [Fact]
        public void FindAndReplace_IgnoresCaseBlanksWidthAndHtmlOnlyWhenAsked_AndReplacesEveryMatch()
        {
            int shopId = NewShop(1, "淘宝店");
            // The text has a double space, HTML tags, and full-width letters in the second
            // occurrence.
            List<int> ids = new List<int> { NewProduct(shopId, "A", content: "<p>Red  Shirt</p><b>ＲＥＤ</b>shirt") };
            IList<EntityCustom> list = new EditDescriptionController().GetEditContentList(ids, 1);
            EditDescriptionController controller = new EditDescriptionController(list);
            DescriptionView view = new DescriptionView();
            EditDescriptionViewPresenter presenter = new EditDescriptionViewPresenter(view, ids);
            view.Show();

            // The controller takes ignoreBSD before ignoreBlank, so the lambda reorders its
            // arguments; searching and replacing with the same word leaves the text unchanged
            // between calls.
            Func<bool, bool, bool, string> find = (ignoreCase, ignoreBlank, ignoreBSD) =>
            {
                controller.FindAndReplace(ignoreCase, ignoreBSD, ignoreBlank, false, "redshirt", "redshirt");
                return list[0].GetString("matchinfo");
            };
            // With these presenter flags both occurrences match, so the info reads two found.
            presenter.FindAndReplace(true, true, true, false, true, "redshirt");
            string matchInfo = view.List[0].MatchInfo;
            // Replacing with every flag set turns the whole text into TT.
            presenter.ExeFindReplace(true, true, true, false, true, "redshirt", "T");

            // Trace: exact search finds none; ignoring case still fails on the double space; also
            // ignoring blanks matches the first "Red  Shirt" once.
            Assert.Equal("查找到0个", find(false, false, false));
            Assert.Equal("查找到0个", find(true, false, false));
            Assert.Equal("查找到1个", find(true, true, false));
            Assert.Equal("查找到1个", find(true, true, true));
            Assert.Equal("查找到2个", matchInfo);
            Assert.Equal("TT", view.List[0].TmpDescription);
        }

        /// <summary>
        /// A group of duplicates as the product check stores it.
        /// </summary>
        private static int NewGroup(int shopId, string name, params int[] productIds)
        {
            // One group row plus one detail row per product, the same shape the product check
            // writes.
            int id = Insert("chk_sameName", "shopId", shopId, "name", name);
            foreach (int productId in productIds)
            {
                Insert("chk_sameNameDetail", "sameNameId", id, "productId", productId);
            }
            return id;
        }

        private static void SetState(int id, int state, string crtDate)
        {
            DbUtil.ExecuteSql("update sp_item set state={0}, crtDate={1} where id={2}", state, DateTime.Parse(crtDate), id);
        }

        private static int[] Left(params int[] ids)
        {
            // Returns the ids still live, in the order given.
            return ids.Where(id => DbUtil.GetIntBySql("select isDelete from sp_item where id={0}", id) == 0).ToArray();
        }

        [Fact]
        public void SameName_TwoProductsReducedToOne_TheGroupIsNoLongerListed()
        {
            int shopId = NewShop(1, "淘宝店");
            int a = NewProduct(shopId, "T恤");
            int b = NewProduct(shopId, "T恤");
            int group = NewGroup(shopId, "T恤", a, b);
            SameNameView view = new SameNameView();
            CheckSameNameRsltPresenter presenter = new CheckSameNameRsltPresenter(view);
            // Page 1 of 20 rows with no filter; Total counts the groups that are listed.
            presenter.GetCheckSameNameInfo(1, 20, "");
            int before = view.Total;

            // The group id is passed as a string.
            new SameNameController().DeleteAllSameNameOrSameCodeProduct(group.ToString(), 0);
            presenter.GetCheckSameNameInfo(1, 20, "");

            Assert.Equal(1, before);
            Assert.Equal(new[] { a }, Left(a, b));
            Assert.Equal(0, view.Total);
        }

        [Fact]
        public void DeleteAll_KeepsByStateOrder_OnSaleFirst_ThenTheFirstMadeOfTheBestState()
        {
            int shopId = NewShop(1, "淘宝店");
            // Trace: the first group keeps p2, the only product with state 1, over states 0 and 2.
            // The second group has no state 1, so a state-0 product wins; of p4 and p5 it keeps
            // p5, the earlier crtDate.
            int[] p = Enumerable.Range(0, 6).Select(i => NewProduct(shopId, "同名")).ToArray();
            SetState(p[0], 2, "2020-01-01");
            SetState(p[1], 0, "2020-01-03");
            SetState(p[2], 1, "2020-01-05");
            SetState(p[3], 2, "2020-01-01");
            SetState(p[4], 0, "2020-01-04");
            SetState(p[5], 0, "2020-01-02");
            SameNameController controller = new SameNameController();

            controller.DeleteAllSameNameOrSameCodeProduct(NewGroup(shopId, "同名", p[0], p[1], p[2]).ToString(), 0);
            controller.DeleteAllSameNameOrSameCodeProduct(NewGroup(shopId, "同名", p[3], p[4], p[5]).ToString(), 0);

            Assert.Equal(new[] { p[2], p[5] }, Left(p));
        }

        [Fact]
        public void DeleteAll_NoStateOfTheOrder_KeepsTheFirstMade()
        {
            int shopId = NewShop(1, "淘宝店");
            int a = NewProduct(shopId, "同名");
            int b = NewProduct(shopId, "同名");
            // State 3 is not in the keep order, so the earlier crtDate decides and b stays.
            SetState(a, 3, "2020-01-02");
            SetState(b, 3, "2020-01-01");

            new SameNameController().DeleteAllSameNameOrSameCodeProduct(NewGroup(shopId, "同名", a, b).ToString(), 0);

            Assert.Equal(new[] { b }, Left(a, b));
        }

        [Fact]
        public void MergeData_TheKeptProductTakesWhatItLacks_TheDuplicateGoesToTheRecycleBin()
        {
            int shopId = NewShop(1, "淘宝店");
            // The kept product has no code, content or picture; the duplicate has all three.
            int kept = NewProduct(shopId, "T恤", content: "");
            int dup = NewProduct(shopId, "T恤", code: "A1", content: "<p>纯棉</p>");
            Insert("sp_pictures", "itemId", dup, "localPath", "Pic\\1.jpg");
            NewGroup(shopId, "T恤", kept, dup);
            SameNameView view = new SameNameView();
            CheckSameNameRsltPresenter presenter = new CheckSameNameRsltPresenter(view);

            presenter.SetSameNameProduct(kept.ToString());
            // The second argument is the product the view last received.
            presenter.MergeData(presenter.GetProductEntity(kept.ToString()), view.Product, dup.ToString());

            Assert.Equal("A1", view.Product.GetString("code"));
            Assert.Equal("<p>纯棉</p>", Content(kept));
            Assert.Equal("Pic\\1.jpg", DbUtil.GetStringBySql("select localPath from sp_pictures where itemId={0}", kept));
            Assert.Equal(new[] { kept }, Left(kept, dup));
            // Only one detail row remains, so the duplicate's row was removed from the group.
            Assert.Equal(1, DbUtil.GetIntBySql("select count(*) from chk_sameNameDetail"));
        }
    }
}
