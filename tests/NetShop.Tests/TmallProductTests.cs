/*
 * Checks the UpLoadTmallProduct job of TmallProductControl. It sends the products of a platform
 * shop to the test server and stores the returned online id on each product. Products without a
 * category, products of another platform's shop and missing products are refused, and every case
 * is summed up in one result line.
 */
using System.Collections.Generic;
using System.Linq;
using DataUtil;
using NetShop.Client.Controller.Tmall;
using NetShopEngine;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NetShop.Tests
{
    public class TmallProductTests : ProductTestBase
    {
        [Fact]
        public void UpLoadTmallProduct_SendsTheProductsAndKeepsTheirIds_AnotherUploadReplaces()
        {
            int shopId = NewShop(1, "天猫店");
            // The sort with keys 'books' comes from the schema's own data, and its keys value is
            // what the server receives as cid.
            int sortId = new Entity("sys_sysSort").GetFirstByWhere("keys='books'").GetInt("id");
            int id = NewProduct(shopId, "茶杯", "C1", "<p>好杯</p>");
            DbUtil.ExecuteSql("update sp_item set spSortId={0} where id={1}", sortId, id);
            TmallProductControl controller = new TmallProductControl();

            NetShop.Common.ExcResult r = Run(controller, "UpLoadTmallProduct", new List<int> { id });
            // The same product is uploaded a second time, and the single-item assertion below
            // shows this replaces the item rather than adding another.
            Run(controller, "UpLoadTmallProduct", new List<int> { id });

            Assert.StartsWith("共1个商品，上传成功1个，失败0个", (string)r.ResultList[0]);
            JObject sent = (JObject)Assert.Single(PlatformApi.Query("Taobao", "items", new Dictionary<string, object> { { "outerId", "C1" } }));
            Assert.Equal(new object[] { "茶杯", "books", "<p>好杯</p>", "tmall" }, new object[] { (string)sent["title"], (string)sent["cid"], (string)sent["desc"], (string)sent["itemType"] });
            // The server's item id is written back into the product's onLineKey.
            Assert.Equal((string)sent["id"], new Entity("sp_item").FindByKey(id).GetString("onLineKey"));
        }

        [Fact]
        public void UpLoadTmallProduct_ProductsOfOtherPlatformsOrWithoutACategoryAreNotSent()
        {
            int noSort = NewProduct(NewShop(1, "天猫店"), "无类目");
            int paipai = NewProduct(NewShop(2, "拍拍店"), "拍拍货");

            // 404 is an id with no product row, which gives the not-found case.
            string result = (string)Run(new TmallProductControl(), "UpLoadTmallProduct", new List<int> { noSort, paipai, 404 }).ResultList[0];

            Assert.StartsWith("共3个商品，上传成功0个，失败3个", result);
            Assert.Contains("商品" + noSort + "：没有选择类目", result);
            Assert.Contains("商品" + paipai + "：不是天猫（淘宝）店铺的商品", result);
            Assert.Contains("商品404：商品不存在", result);
            // None of the three refused products reached the server.
            Assert.Empty(PlatformApi.Query("Taobao", "items", null));
        }
    }
}
