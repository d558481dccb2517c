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
        private int shopId;
        private string[] ids;

        /// <summary>
        /// Two products of a Taobao shop, the first with a picture.
        /// </summary>
        private void TwoProducts(int sysId)
        {
            shopId = NewShop(sysId, "源店");
            int first = NewProduct(shopId, "T恤", "A1", "<p>纯棉\r\n短袖</p>");
            int second = NewProduct(shopId, "衬衫, 长袖", "B1");
            AddPicture(first, "f1.jpg", "jpeg bytes");
            ids = new[] { first.ToString(), second.ToString() };
        }

        /// <summary>
        /// The products read back into a new shop: names, prices, codes, descriptions, and the
        /// first one's picture.
        /// </summary>
        private void AssertReadBack(int toShop)
        {
            DataTable items = DbUtil.FindDtBySql("select i.*, c.content from sp_item i left join sp_itemContent c on c.itemId=i.id where i.shopId={0} order by i.id", toShop);
            Assert.Equal(new[] { "T恤", "衬衫, 长袖" }, items.Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            Assert.Equal(new[] { "A1", "B1" }, items.Rows.Cast<DataRow>().Select(r => (string)r["code"]));
            Assert.Equal(new[] { 12.5m, 12.5m }, items.Rows.Cast<DataRow>().Select(r => (decimal)r["price"]));
            Assert.Equal("<p>纯棉\r\n短袖</p>", items.Rows[0]["content"]);
            string pic = DbUtil.GetStringBySql("select localPath from sp_pictures where itemId={0}", items.Rows[0]["id"]);
            Assert.Equal("jpeg bytes", File.ReadAllText(Path.Combine(Application.StartupPath, pic)));
        }

        [Fact]
        public void TaobaoExport_IsReadBackByTheTaobaoImporter()
        {
            TwoProducts(1);
            string file = Path.Combine(Dir, "out", "items.csv");

            Export(new TaobaoCsvWriteController(file, new[] { shopId.ToString() }, ids));

            Assert.Equal("导出成功", LastMessage);
            int toShop = NewShop(1, "新店");
            Import(new TaobaoCsvParseController(toShop, toShop, file, '\t', Path.Combine(Dir, "out", "items"), false, true));
            AssertReadBack(toShop);
        }

        [Fact]
        public void Taobao5Export_IsReadBackByTheTaobao5Importer()
        {
            TwoProducts(1);
            string file = Path.Combine(Dir, "out", "items.csv");

            Export(new Taobao5CsvWriteController(file, new[] { shopId.ToString() }, ids));

            Assert.Equal("导出成功", LastMessage);
            int toShop = NewShop(1, "新店");
            Import(new Taobao5CsvParseController(toShop, toShop, file, '\t', Path.Combine(Dir, "out", "items"), false, true));
            AssertReadBack(toShop);
        }

        [Fact]
        public void PaipaiExport_IsReadBackByThePaipaiImporter()
        {
            TwoProducts(2);
            string file = Path.Combine(Dir, "out", "items.csv");

            Export(new PaipaiCsvWriteController(file, new[] { shopId.ToString() }, ids));

            Assert.Equal("导出成功", LastMessage);
            int toShop = NewShop(2, "新店");
            Import(new PaipaiCsvParseController(toShop, toShop, file, ',', Path.Combine(Dir, "out", "items") + Path.DirectorySeparatorChar, false, true));
            AssertReadBack(toShop);
        }
    }
}
