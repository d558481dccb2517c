/*
 * Integration tests for batch product editing, run against the database through the
 * BatchEditController and BatchEditPresenter. GetBatchEditInfo loads editable rows for a set of
 * product ids. The test changes those rows and saves them with Price or Nums, then reads sp_item,
 * sp_sellProperty and sp_listOperation back with DbUtil. Products come from ProductTestBase with a
 * price of 12.5, which the expected values are built on: 12.5 × 1.1 = 13.75. Further tests drive
 * PrdProperty and the presenter's ship-way, sell-type and shop-category edits, and check what each
 * writes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopClientPresenter;
using Xunit;

namespace NetShop.Tests
{
    public class BatchEditTests : ProductTestBase
    {
        /// <summary>
        /// Reads a product's stored price as a decimal, so asserts can compare prices across
        /// several ids with ids.Select(Price).
        /// </summary>
        private static decimal Price(int id)
        {
            return DataConvert.ToDecimal(DbUtil.GetStringBySql("select price from sp_item where id={0}", id));
        }

        [Fact]
        public void BatchEdit_PriceRaisedOnThreeProducts_IsSavedAndRecordedForTheSync()
        {
            int shopId = NewShop(1, "淘宝店");
            List<int> ids = new List<int> { NewProduct(shopId, "A"), NewProduct(shopId, "B"), NewProduct(shopId, "C") };
            BatchEditController controller = new BatchEditController();
            BatchEditPresenter presenter = new BatchEditPresenter();

            // The first ResultList entry holds the editable rows, one per requested id, with price
            // as the field the loop below rewrites.
            IList<EntityCustom> rows = (IList<EntityCustom>)Run(controller, "GetBatchEditInfo", ids, 1, BatchEditTypeEnum.Price).ResultList[0];
            // ComputePrice returns a formatted string, so each row's price is replaced by text
            // such as "13.75" (12.5 × 1.1) rather than a decimal.
            foreach (EntityCustom row in rows) row["price"] = presenter.ComputePrice(row.GetDecimal("price"), "*", 1.1m);
            NetShop.Common.ExcResult r = Run(controller, "Price", rows, false);

            Assert.True(r.ExcSuc);
            Assert.Equal(new[] { 13.75m, 13.75m, 13.75m }, ids.Select(Price));
            // Each saved product is expected to leave one unsent Edit row in sp_listOperation, so
            // three products give a count of 3.
            Assert.Equal(3, DbUtil.GetIntBySql("select count(*) from sp_listOperation where operationType={0} and isUpload=0", (int)ListOperationEnum.Edit));
        }

        [Fact]
        public void ComputePrice_WorksEachSignOut_AndLeavesThePriceForAnUnknownSignOrADivisionByZero()
        {
            BatchEditPresenter presenter = new BatchEditPresenter();

            // Results are rounded to two decimals and returned as text: 12.5 / 3 = 4.1666… gives
            // "4.17", and "=" sets the value outright.
            Assert.Equal("15.50", presenter.ComputePrice(12.5m, "+", 3));
            Assert.Equal("9.50", presenter.ComputePrice(12.5m, "-", 3));
            Assert.Equal("13.75", presenter.ComputePrice(12.5m, "*", 1.1m));
            Assert.Equal("4.17", presenter.ComputePrice(12.5m, "/", 3));
            Assert.Equal("20.00", presenter.ComputePrice(12.5m, "=", 20));
            // A zero divisor and an unrecognised sign both leave the input unchanged, still
            // formatted to two places.
            Assert.Equal("12.50", presenter.ComputePrice(12.5m, "/", 0));
            Assert.Equal("12.50", presenter.ComputePrice(12.5m, "%", 3));
        }

        [Fact]
        public void Save_AFailingProductIsRolledBack_TheOthersAreSaved()
        {
            int shopId = NewShop(1, "淘宝店");
            List<int> ids = new List<int> { NewProduct(shopId, "A"), NewProduct(shopId, "B"), NewProduct(shopId, "C") };
            BatchEditController controller = new BatchEditController();
            IList<EntityCustom> rows = (IList<EntityCustom>)Run(controller, "GetBatchEditInfo", ids, 1, BatchEditTypeEnum.Price).ResultList[0];
            foreach (EntityCustom row in rows) row["price"] = "20";
            // B's price is written, then recording its change fails: the whole save of B must go.
            DbUtil.ExecuteSql("create trigger fail_b before insert on sp_listOperation when new.itemId=" + ids[1] + " begin select raise(abort, 'fail'); end");

            NetShop.Common.ExcResult r = Run(controller, "Price", rows, false);

            Assert.False(r.ExcSuc);
            // The second ResultList entry lists the ids that failed, here only B, while A and C
            // keep their new price of 20.
            Assert.Equal(new List<int> { ids[1] }, (List<int>)r.ResultList[1]);
            Assert.Equal(new[] { 20m, 12.5m, 20m }, ids.Select(Price));
        }

        [Fact]
        public void Save_SellPropertyPricesOnlyWithIsSaveSell_AndAQuantityReachesTheProductsSharingTheStock()
        {
            int shopId = NewShop(1, "淘宝店");
            int a = NewProduct(shopId, "A");
            int b = NewProduct(shopId, "B");
            int shared = NewProduct(shopId, "共享库存");
            // Points the stock link of both a and the shared product at a, so they share one stock
            // record.
            DbUtil.ExecuteSql("update sp_item set kcItemId={0} where id in ({0},{1})", a, shared);
            // Gives a one sell property at the product's own price of 12.5, so a later change to
            // 30 is visible.
            int skuId = Insert("sp_sellProperty", "itemId", a, "price", 12.5m);
            BatchEditController controller = new BatchEditController();
            BatchEditPresenter presenter = new BatchEditPresenter();

            IList<EntityCustom> prices = (IList<EntityCustom>)Run(controller, "GetBatchEditInfo", new List<int> { a }, 1, BatchEditTypeEnum.Price).ResultList[0];
            foreach (EntityCustom row in prices) row["price"] = "30";
            // The first save passes false for the last argument, and the test expects the sell
            // property to keep 12.5. The second save passes true and is expected to write 30 to it
            // as well.
            Run(controller, "Price", prices, false);
            decimal skuPriceWithout = DataConvert.ToDecimal(DbUtil.GetStringBySql("select price from sp_sellProperty where id={0}", skuId));
            Run(controller, "Price", prices, true);
            // Only the second ResultList entry is checked; it is expected to be true for these two
            // products.
            ExcResult nums = Run(presenter, "batachdit_nums_getdata", new List<int> { a, b }, "nums");
            Run(controller, "Nums", new List<EntityCustom> { Nums(a, 7), Nums(b, 8) }, false);

            // A single product with one sell property is expected to yield two editable rows.
            Assert.Equal(2, prices.Count);
            Assert.Equal(12.5m, skuPriceWithout);
            Assert.Equal(30m, DataConvert.ToDecimal(DbUtil.GetStringBySql("select price from sp_sellProperty where id={0}", skuId)));
            Assert.True((bool)nums.ResultList[1]);
            // The shared product is not among the saved rows, yet it is expected to take a's
            // quantity of 7 through the shared stock link.
            Assert.Equal(new[] { 7, 8, 7 }, new[] { a, b, shared }.Select(id => DbUtil.GetIntBySql("select nums from sp_item where id={0}", id)));
        }

        /// <summary>
        /// Builds the minimal row Nums needs: the product id and its new quantity.
        /// </summary>
        private static EntityCustom Nums(int id, int nums)
        {
            EntityCustom e = new EntityCustom();
            e["id"] = id;
            e["nums"] = nums;
            return e;
        }

        [Fact]
        public void PrdProperty_TakesTheReferencesValues_AmazonProductsQueuedUnlessRejected_OtherPlatformsUnchanged()
        {
            int taobao = NewShop(1, "淘宝店");
            int amazon = NewShop(5, "亚马逊店");
            int t = NewProduct(taobao, "T");
            int am = NewProduct(amazon, "A");
            int rejected = NewProduct(amazon, "R");
            DbUtil.ExecuteSql("update sp_item set state={0} where id={1}", (int)ProductStateEnum.AmazonReject, rejected);
            // Clears sp_listOperation so the queue asserts below only see rows written by
            // PrdProperty.
            DbUtil.ExecuteSql("delete from sp_listOperation");
            List<EditSortPropertyDTO> values = new List<EditSortPropertyDTO> { new EditSortPropertyDTO { SortId = 50, PropertyId = 7, Name = "材质", Value = "棉" } };

            // Product ids and property values are both keyed by platform id (1 and 5). Values are
            // given only for platform 1, so the Amazon products get no sp_property rows.
            NetShop.Common.ExcResult r = Run(new BatchEditController(), "PrdProperty",
                new Dictionary<int, IList<int>> { { 1, new List<int> { t } }, { 5, new List<int> { am, rejected } } },
                new Dictionary<int, IList<EditSortPropertyDTO>> { { 1, values } }, 0);

            Assert.True(r.ExcSuc);
            Assert.Equal(50, DbUtil.GetIntBySql("select spSortId from sp_item where id={0}", t));
            Assert.Equal("棉", DbUtil.GetStringBySql("select value from sp_property where itemId={0} and propertyId=7", t));
            Assert.Equal(0, DbUtil.GetIntBySql("select count(*) from sp_property where itemId in ({0},{1})", am, rejected));
            // The Amazon product is expected to be queued with dataPart "0", while the one in
            // AmazonReject state gets no queue row.
            Assert.Equal("0", DbUtil.GetStringBySql("select dataPart from sp_listOperation where itemId={0}", am));
            Assert.Equal(0, DbUtil.GetIntBySql("select count(*) from sp_listOperation where itemId={0}", rejected));
        }

        [Fact]
        public void PresenterEdits_ShipWayWithTheShopsTemplate_SellTypeWithPriceRise_ShopCategory()
        {
            int shopId = NewShop(1, "淘宝店");
            int sortId = NewShopSort(shopId, "上衣");
            List<int> ids = new List<int> { NewProduct(shopId, "A"), NewProduct(shopId, "B") };
            int tplId = Insert("sys_shipTpl", "shopId", shopId, "name", "包邮");
            BatchEditPresenter presenter = new BatchEditPresenter();
            Dictionary<int, string> values = ids.ToDictionary(id => id, id => "");

            // The last argument maps each shop to its shipping template, so both products are
            // expected to show that template's name.
            Run(presenter, "batchedit_shipway", ids, "买家承担运费", "10", "15", "25", new Dictionary<int, int> { { shopId, tplId } });
            Run(presenter, "batchedit_selltype", values, "sellType", "拍卖", true, "2");
            Run(presenter, "batchedit_shopsort", new Dictionary<int, IList<int>> { { shopId, ids } },
                new Dictionary<int, Dictionary<int, string>> { { shopId, new Dictionary<int, string> { { sortId, "上衣" } } } },
                new Dictionary<int, string> { { shopId, sortId + ",999" } });
            DataTable ship = (DataTable)Run(presenter, "batachdit_shipway_getdata", ids, "shipWay").ResultList[0];

            Assert.Equal(new[] { "包邮", "包邮" }, ship.Rows.Cast<DataRow>().Select(row => row["tplName"]));
            // oldValue is expected to carry the ship-way text passed to batchedit_shipway.
            Assert.Equal("买家承担运费", ship.Rows[0]["oldValue"]);
            Assert.Equal(2, DbUtil.GetIntBySql("select count(*) from sp_item where sellType='拍卖' and priceRise=2 and shopSortIds={0} and shopSortNames='上衣'", sortId.ToString()));
        }
    }
}
