/*
 * Exercises the Taobao CSV importer (`TaobaoCsvParseController`) and the CSV exporter the way
 * their forms run them, through the base class's `Import`/`Export` helpers. Each test creates a
 * shop, writes a file with `WriteFile`, runs the controller and then reads `sp_item` back with
 * `DbUtil`. Between them the tests cover delimiter fallback, per-field overwrite settings on
 * reimport, rows with missing columns, format errors reported through the last message, importing
 * into a shop other than the working one, and an export cancelled before it starts.
 */
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.Service;
using Xunit;

namespace NetShop.Tests
{
    public class CsvRuleTests : CsvTestBase
    {
        /// <summary>
        /// Six Taobao columns; tab-separated files reuse it with every comma turned into a tab.
        /// </summary>
        private const string Header = "宝贝名称,店铺类目,宝贝价格,宝贝数量,商家编码,宝贝编号";

        /// <summary>
        /// Passes the same id as both shops, so the product stays in the working shop; the
        /// cross-shop tests call the constructor directly with two different ids.
        /// </summary>
        private TaobaoCsvParseController Importer(int shopId, string csv, char delimiter = ',', bool checkAllNew = true)
        {
            return new TaobaoCsvParseController(shopId, shopId, csv, delimiter, null, false, checkAllNew);
        }

        /// <summary>
        /// Ordered by id, so the array follows insertion order and can be compared with the
        /// expected names positionally.
        /// </summary>
        private static string[] Names(int shopId)
        {
            return DbUtil.FindDtBySql("select name from sp_item where shopId={0} order by id", shopId).Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray();
        }

        [Fact]
        public void Delimiter_ATabFileIsReadWhenCommaIsChosen_AndACommaFileWhenTabIs()
        {
            int shopId = NewShop(1, "淘宝店");
            // The quoted first field contains a comma, so a correct tab parse must keep "T恤, 短袖"
            // whole rather than splitting it at the comma.
            string tabs = WriteFile("tabs.csv", Header.Replace(',', '\t') + "\r\n\"T恤, 短袖\"\t\t19.9\t5\tA1\t1001\r\n");
            string commas = WriteFile("commas.csv", Header + "\r\n衬衫,,59,1,B1,1002\r\n");

            // Each file is given the other delimiter on purpose; both rows still arriving shows
            // the importer retries with the other separator.
            Import(Importer(shopId, tabs, ','));
            Import(Importer(shopId, commas, '\t'));

            Assert.Equal(new[] { "T恤, 短袖", "衬衫" }, Names(shopId));
            // Price comes back as a decimal, so the expected value is written as 19.9m.
            Assert.Equal(19.9m, DbUtil.FindDtBySql("select price from sp_item where code='A1'").Rows[0][0]);
        }

        [Fact]
        public void ExistingItem_IsKeptOrOverwrittenFieldByFieldAsTheUserSet()
        {
            int shopId = NewShop(1, "淘宝店");
            Import(Importer(shopId, WriteFile("first.csv", Header + "\r\nT恤,,19.9,5,A1,1001\r\n")));
            // Turns off overwriting of price only, so on reimport price keeps 19.9 while nums goes
            // from 5 to 8.
            new BaseService().SetUserConfig("TaoBao", "ImportCover", "price", "false", "tester");

            // checkAllNew is false here, so the row with code A1 is matched to the existing
            // product instead of being added as new.
            Import(Importer(shopId, WriteFile("again.csv", Header + "\r\nT恤,,25,8,A1,1001\r\n"), ',', false));

            // Single also proves the reimport did not create a second item.
            DataRow item = DbUtil.FindDtBySql("select * from sp_item where shopId={0}", shopId).Rows.Cast<DataRow>().Single();
            Assert.Equal(19.9m, item["price"]);
            Assert.Equal(8, item["nums"]);
        }

        [Fact]
        public void ARowWithAMissingColumn_IsImportedWithThatFieldEmpty_AlsoAfterTheDelimiterFallBack()
        {
            int shopId = NewShop(1, "淘宝店");
            // The second row stops after the price column, so code and nums have no value in the
            // file.
            string csv = WriteFile("short.csv", Header + "\r\nT恤,,19.9,5,A1,1001\r\n衬衫,,59\r\n");
            string tabs = WriteFile("short-tabs.csv", Header.Replace(',', '\t') + "\r\n帽子\t\t25\r\n");

            Import(Importer(shopId, csv));
            Import(Importer(shopId, tabs));

            Assert.Equal(new[] { "T恤", "衬衫", "帽子" }, Names(shopId));
            // A missing text column is stored as an empty string and a missing number as 0.
            Assert.Equal("", DbUtil.GetStringBySql("select code from sp_item where name='衬衫'"));
            Assert.Equal(0, DbUtil.GetIntBySql("select nums from sp_item where name='衬衫'"));
        }

        [Fact]
        public void AFileOfAnotherPlatformOrAnUnclosedQuote_StopsTheImportWithAMessage()
        {
            int shopId = NewShop(1, "淘宝店");
            string paipai = WriteFile("paipai.csv", "商品名称,价格\r\n帽子,5\r\n");
            // The quote opened before T恤 is never closed.
            string broken = WriteFile("broken.csv", Header + "\r\n\"T恤,,19.9,5,A1,1001\r\n");

            DoWorkEventArgs wrongPlatform = Import(Importer(shopId, paipai));
            // Saved now because the next import adds messages, and LastMessage returns only the
            // newest one.
            string first = LastMessage;
            DoWorkEventArgs unclosed = Import(Importer(shopId, broken));

            // Both failures are reported the same way, through e.Result, with the text of the last
            // message as the distinguishing detail.
            Assert.Equal("错误", wrongPlatform.Result);
            Assert.Equal("发生错误：选择的文件与平台格式不一致，请重新选择文件或平台", first);
            Assert.Equal("错误", unclosed.Result);
            Assert.Equal("发生错误：不能解析文件,请选择与导入文件相匹配的平台", LastMessage);
            Assert.Empty(Names(shopId));
        }

        [Fact]
        public void ImportIntoAnotherShop_TheProductEndsInTheRealShopAndTheWorkCopyGoes()
        {
            int workShop = NewShop(1, "淘宝店");
            int realShop = NewShop(2, "拍拍店");
            string csv = WriteFile("items.csv", Header + "\r\nT恤,,19.9,5,A1,1001\r\n");

            // The first id is the shop that keeps the product; the second is the working shop
            // where the row is staged.
            Import(new TaobaoCsvParseController(realShop, workShop, csv, ',', null, false, true));

            // The final message is a CsvEventArgs carrying the ids of the newly created items.
            int id = ((CsvEventArgs)Messages.Last()).lstNewItemIds.Single();
            Assert.Equal(realShop, new ImportCsvService().GetShopId(id));
            // The item takes sysId 2 from the real shop, not sysId 1 from the working shop.
            Assert.Equal(2, DbUtil.GetIntBySql("select sysId from sp_item where id={0}", id));
            Assert.Empty(Names(workShop));
        }

        [Fact]
        public void ReimportIntoAnotherShop_KeepsTheFieldsOfTheProductInTheRealShop()
        {
            int workShop = NewShop(1, "淘宝店");
            int realShop = NewShop(2, "拍拍店");
            // The item-number column is left empty in both files.
            Import(new TaobaoCsvParseController(realShop, workShop, WriteFile("first.csv", Header + "\r\nT恤,,19.9,5,A1,\r\n"), ',', null, false, true));
            new BaseService().SetUserConfig("TaoBao", "ImportCover", "price", "false", "tester");

            Import(new TaobaoCsvParseController(realShop, workShop, WriteFile("again.csv", Header + "\r\nT恤,,25,8,A1,\r\n"), ',', null, false, false));

            // The price setting also holds across shops, and Single shows the reimport produced no
            // duplicate in the real shop.
            Assert.Equal(19.9m, DbUtil.FindDtBySql("select price from sp_item where shopId={0}", realShop).Rows.Cast<DataRow>().Single()[0]);
        }

        [Fact]
        public void CancelledExport_LeavesNoFileBehind()
        {
            int shopId = NewShop(1, "淘宝店");
            int id = NewProduct(shopId, "T恤");
            string file = Path.Combine(Dir, "out", "items.csv");
            // The folder named after the export file is created beforehand, so its absence
            // afterwards proves the cancelled export removed it.
            Directory.CreateDirectory(Path.Combine(Dir, "out", "items"));
            BackgroundWorker worker = Worker();
            // CancelAsync sets CancellationPending before Export begins, so the export sees the
            // cancellation immediately.
            worker.CancelAsync();

            DoWorkEventArgs e = Export(new TaobaoCsvWriteController(file, new[] { shopId.ToString() }, new[] { id.ToString() }), worker);

            Assert.True(e.Cancel);
            Assert.False(File.Exists(file));
            Assert.False(Directory.Exists(Path.Combine(Dir, "out", "items")));
        }
    }
}
