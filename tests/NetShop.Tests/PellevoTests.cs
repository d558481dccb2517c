/*
 * Reads a stock CSV with ImportPellevoBkInfoService and saves the three tables it fills through
 * ImportPellevoBkInfoController. It then checks pellevo_bkInfo: a row whose seller code matches a
 * product is tied to that product, and an existing row for the same sku is replaced, not
 * duplicated.
 */
using System.Data;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.Service;
using Xunit;

namespace NetShop.Tests
{
    public class PellevoTests : CsvTestBase
    {
        [Fact]
        public void StockRecords_AreImported_ThoseOfAProductWithIt_AnEarlierRecordReplaced()
        {
            int shopId = NewShop(1, "淘宝店");
            int product = NewProduct(shopId, "T恤", "A1");
            // An earlier record for Z9 with 1 in stock, which the import must overwrite with 7.
            Insert("pellevo_bkInfo", "sszgUserName", "tester", "skuCode", "Z9", "warehouseNums", 1);
            string csv = WriteFile("stock.csv", "商家编码,厂商编码,仓库名称,库存数量,待发数量\r\nA1,M-1,杭州仓,30,2\r\nZ9,M-9,上海仓,7,0\r\n");
            DataTable withoutProduct, withProduct, imported;
            new ImportPellevoBkInfoService().ReadBkInfoFile(csv, out withoutProduct, out withProduct, out imported);

            NetShop.Common.ExcResult r = Run(new ImportPellevoBkInfoController(), "SaveBkInfo", withoutProduct, withProduct, imported);

            Assert.Equal(0, r.ResultList[0]);
            Assert.Equal(product, DbUtil.GetIntBySql("select itemId from pellevo_bkInfo where skuCode='A1'"));
            Assert.Equal(30, DbUtil.GetIntBySql("select warehouseNums from pellevo_bkInfo where skuCode='A1'"));
            DataTable z9 = DbUtil.FindDtBySql("select * from pellevo_bkInfo where skuCode='Z9'");
            Assert.Equal(1, z9.Rows.Count);
            Assert.Equal(7, z9.Rows[0]["warehouseNums"]);
            // No product has the code Z9, so the replaced row keeps itemId 0.
            Assert.Equal(0, z9.Rows[0]["itemId"]);
        }
    }
}
