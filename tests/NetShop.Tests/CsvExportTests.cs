/*
 * Round-trip tests for the product CSV export. Each test creates products in a shop, writes them
 * with a platform's CsvWriteController, and then either reads the file back with the matching
 * CsvParseController into a new shop or inspects the written files directly. Export, Import,
 * LastMessage and Dir come from CsvTestBase. Pictures and description files are written to an
 * "items" folder next to items.csv.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataUtil;
using NetShop.Client.Controller;
using Xunit;

namespace NetShop.Tests
{
    public class CsvExportTests : CsvTestBase
    {
        /// <summary>
        /// Exports two products of a shop of the platform, the first with a picture, and reads the
        /// file back into a new shop: names, prices, codes, descriptions, and the first one's picture.
        /// </summary>
        private void AssertReadBack(int sysId, Func<string, string[], string[], CsvWriteController> writer, Func<int, string, string, CsvParseController> reader)
        {
            int shopId = NewShop(sysId, "源店");
            // The description holds HTML and a CRLF line break, and the second name holds a comma.
            // Reading both back unchanged shows that the writer's quoting and escaping survive the
            // parser.
            int first = NewProduct(shopId, "T恤", "A1", "<p>纯棉\r\n短袖</p>");
            int second = NewProduct(shopId, "衬衫, 长袖", "B1");
            AddPicture(first, "f1.jpg", "jpeg bytes");
            string file = Path.Combine(Dir, "out", "items.csv");

            Export(writer(file, new[] { shopId.ToString() }, new[] { first.ToString(), second.ToString() }));

            Assert.Equal("导出成功", LastMessage);
            int toShop = NewShop(sysId, "新店");
            // The third argument names the picture folder next to the CSV, which the importer
            // reads the exported picture from.
            Import(reader(toShop, file, Path.Combine(Dir, "out", "items")));
            DataTable items = DbUtil.FindDtBySql("select i.*, c.content from sp_item i left join sp_itemContent c on c.itemId=i.id where i.shopId={0} order by i.id", toShop);
            Assert.Equal(new[] { "T恤", "衬衫, 长袖" }, items.Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            Assert.Equal(new[] { "A1", "B1" }, items.Rows.Cast<DataRow>().Select(r => (string)r["code"]));
            Assert.Equal(new[] { 12.5m, 12.5m }, items.Rows.Cast<DataRow>().Select(r => (decimal)r["price"]));
            Assert.Equal("<p>纯棉\r\n短袖</p>", items.Rows[0]["content"]);
            string pic = DbUtil.GetStringBySql("select localPath from sp_pictures where itemId={0}", items.Rows[0]["id"]);
            // The stored picture path is relative, so it is resolved against
            // Application.StartupPath before its content is compared.
            Assert.Equal("jpeg bytes", File.ReadAllText(Path.Combine(Application.StartupPath, pic)));
        }

        [Fact]
        public void TaobaoExport_IsReadBackByTheTaobaoImporter()
        {
            // Taobao files are read with a tab as the delimiter.
            AssertReadBack(1, (file, shops, ids) => new TaobaoCsvWriteController(file, shops, ids),
                (shop, file, pics) => new TaobaoCsvParseController(shop, shop, file, '\t', pics, false, true));
        }

        [Fact]
        public void Taobao5Export_IsReadBackByTheTaobao5Importer()
        {
            AssertReadBack(1, (file, shops, ids) => new Taobao5CsvWriteController(file, shops, ids),
                (shop, file, pics) => new Taobao5CsvParseController(shop, shop, file, '\t', pics, false, true));
        }

        [Fact]
        public void PaipaiExport_IsReadBackByThePaipaiImporter()
        {
            AssertReadBack(2, (file, shops, ids) => new PaipaiCsvWriteController(file, shops, ids),
                (shop, file, pics) => new PaipaiCsvParseController(shop, shop, file, ',', pics + Path.DirectorySeparatorChar, false, true));
        }

        [Fact]
        public void PaipaiExport_AProductWithSixPictures_GetsItsDescriptionFile()
        {
            int shopId = NewShop(2, "源店");
            int item = NewProduct(shopId, "T恤", "A1", "<p>纯棉</p>");
            for (int i = 1; i <= 6; i++) AddPicture(item, "f" + i + ".jpg", "jpeg " + i);
            string file = Path.Combine(Dir, "out", "items.csv");

            Export(new PaipaiCsvWriteController(file, new[] { shopId.ToString() }, new[] { item.ToString() }));

            // The product has six pictures, and exactly one .htm description file is expected in
            // the items folder.
            string desc = Directory.GetFiles(Path.Combine(Dir, "out", "items"), "*.htm").Single();
            // The description file is read with code page 936, and it is expected to hold the
            // product's HTML.
            Assert.Equal("<p>纯棉</p>", File.ReadAllText(desc, System.Text.Encoding.GetEncoding(936)));
        }

        [Fact]
        public void Taobao5Export_WritesTheFoodProductionStartDate()
        {
            int shopId = NewShop(1, "源店");
            int item = NewProduct(shopId, "茶叶", "C1");
            Insert("sp_foodSecurity", "itemId", item, "sysId", 1, "productDateStart", new DateTime(2020, 1, 1), "productDateEnd", new DateTime(2020, 6, 30));
            string file = Path.Combine(Dir, "out", "items.csv");

            Export(new Taobao5CsvWriteController(file, new[] { shopId.ToString() }, new[] { item.ToString() }));

            // The two food production dates are expected as key:value pairs in yyyy-MM-dd form,
            // end before start.
            Assert.Contains("product_date_end:2020-06-30;product_date_start:2020-01-01", File.ReadAllText(file));
        }
    }
}
