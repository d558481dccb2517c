/*
 * Runs the shop's order CSV importer on files written on the fly, then checks what lands in
 * bill_order and bill_orderProduct and in the last progress message. Rows that share an order code
 * are expected to become one order with several products. A second import of the same file
 * replaces its order instead of adding one. A file whose header belongs to another layout is
 * refused before anything is written.
 */
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using DataUtil;
using NetShop.Client.Controller;
using Xunit;

namespace NetShop.Tests
{
    public class OrderCsvTests : CsvTestBase
    {
        /// <summary>
        /// Header of the per-product layout. The full-width comma inside one column name is not the
        /// ',' separator, so that text stays a single column.
        /// </summary>
        private const string Header = "订单编号,订单状态,买家昵称,买家联系电话,收货人姓名,收货人详细地址,收货人手机，电话,商品名称,单价,数量,调价,实收款\r\n";

        private TaobaoOrderCsvPaserController Importer(int shopId, string csv)
        {
            // The shop id is passed twice and ',' is the field separator; the remaining arguments
            // are passed as they stand.
            return new TaobaoOrderCsvPaserController(shopId, shopId, csv, ',', null, false, true);
        }

        [Fact]
        public void OrderCsv_TwoOrdersAreImportedWithTheirItems()
        {
            int shopId = NewShop(1, "淘宝店");
            int product = NewProduct(shopId, "纯棉T恤");
            // Order 1001 spans two rows, so three data rows give two orders, the first of them
            // with two products.
            string csv = WriteFile("orders.csv", Header
                + "1001,等待卖家发货,张三,0571-1,张三,杭州西湖,138,纯棉T恤,19.9,2,-2,60\r\n"
                + "1001,等待卖家发货,张三,0571-1,张三,杭州西湖,138,衬衫,20,1,0,60\r\n"
                + "1002,交易成功,李四,021-2,李四,上海,139,纯棉T恤,19.9,1,0,19.9\r\n");

            Import(Importer(shopId, csv));

            DataTable orders = DbUtil.FindDtBySql("select * from bill_order where shopId={0} order by orderCode", shopId);
            Assert.Equal(new[] { "1001", "1002" }, orders.Rows.Cast<DataRow>().Select(r => (string)r["orderCode"]));
            Assert.Equal(new[] { 1, 3 }, orders.Rows.Cast<DataRow>().Select(r => (int)r["state"]));
            DataTable items = DbUtil.FindDtBySql("select * from bill_orderProduct where bill_order_id={0} order by id", orders.Rows[0]["id"]);
            Assert.Equal(new[] { "纯棉T恤", "衬衫" }, items.Rows.Cast<DataRow>().Select(r => (string)r["productName"]));
            Assert.Equal(product, items.Rows[0]["productId"]);
            // The -2 in the adjust column is carried onto the first product of order 1001.
            Assert.Equal(-2m, items.Rows[0]["curAdjustFee"]);
            Assert.Equal(1, DbUtil.GetIntBySql("select count(*) from bill_orderProduct where bill_order_id={0}", orders.Rows[1]["id"]));
            Assert.Equal("总共有3条数据，成功导入了3条数据...", LastMessage);
        }

        [Fact]
        public void OrderCsv_ReportLayout_UnitPriceFromTheTotal_AndAnImportAgainReplacesTheOrder()
        {
            int shopId = NewShop(1, "淘宝店");
            // The summary layout has no unit price. With a total of 90 and a quantity of 3, the
            // price is expected to be 90 / 3 = 30, while the product total takes the 95 actually
            // paid.
            string csv = WriteFile("orders.csv", "订单编号,买家会员名,总金额,买家实际支付金额,买家应付邮费,订单状态,收货人姓名,收货地址,联系手机,宝贝标题,宝贝总数量\r\n"
                + "2001,王五,90,95,5,买家已付款，等待卖家发货,王五,北京,137,帽子,3\r\n");

            Import(Importer(shopId, csv));
            // Importing the same file twice must still leave a single order, which the Single call
            // below enforces.
            Import(Importer(shopId, csv));

            DataRow order = DbUtil.FindDtBySql("select * from bill_order where shopId={0}", shopId).Rows.Cast<DataRow>().Single();
            Assert.Equal(1, order["state"]);
            DataRow item = DbUtil.FindDtBySql("select * from bill_orderProduct where bill_order_id={0}", order["id"]).Rows.Cast<DataRow>().Single();
            Assert.Equal(30m, item["price"]);
            Assert.Equal(95m, item["curTotalPrice"]);
            // No product of that name exists in this shop, so the product link stays empty.
            Assert.Null(DbUtil.GetStringBySql("select productId from bill_orderProduct where id={0}", item["id"]));
        }

        [Fact]
        public void OrderCsv_AnOrderMissingARequiredColumnIsNotImported_AFileOfAnotherPlatformIsRefused()
        {
            int shopId = NewShop(1, "淘宝店");
            string missing = WriteFile("missing.csv", "订单编号,订单状态,收货人姓名,商品名称,数量\r\n3001,交易成功,赵六,袜子,2\r\n");
            string other = WriteFile("other.csv", "商品名称,价格\r\n袜子,5\r\n");

            Import(Importer(shopId, missing));
            Assert.Equal("总共有1条数据，成功导入了0条数据...", LastMessage);
            DoWorkEventArgs refused = Import(Importer(shopId, other));

            // A header from another layout fails the whole run. The count covers bill_order across
            // all shops, so neither file may have left an order.
            Assert.Equal("错误", refused.Result);
            Assert.Equal("发生错误：选择文件与平台不一致，请重新选择文件或平台", LastMessage);
            Assert.Equal(0, DbUtil.GetIntBySql("select count(*) from bill_order"));
        }
    }
}
