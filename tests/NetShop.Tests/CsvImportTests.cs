/*
 * Runs the CSV import controllers against files written into the test folder, then reads the
 * resulting rows straight from the database to check them. Each test creates a shop, writes the
 * CSV and any picture, description or stock files, and passes paths, separator and flags to a
 * controller, which `Import` runs as a BackgroundWorker's DoWork would. The results are checked in
 * the tables `sp_item`, `sp_itemContent`, `sp_pictures`, `sp_property` and `sp_sellProperty`, and
 * in the last message the controller sent.
 */
using System.Data;
using System.Text;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataUtil;
using NetShop.Client.Controller;
using Xunit;

namespace NetShop.Tests
{
    public class CsvImportTests : CsvTestBase
    {
        [Fact]
        public void TaobaoCsv_TwoProductsAreImportedWithPictureAndSkus()
        {
            int shopId = NewShop(1, "淘宝店");
            // The category keys 50000 match the 宝贝类目 column of the first row, so the imported item
            // is expected to link to this sort through `spSortId`.
            int sortId = NewTaobaoSort();
            string picDir = Path.Combine(Dir, "pics");
            WriteFile("pics/p1.tbi", "jpeg bytes");
            // The first row's 宝贝属性 holds three key:value pairs, which should give three
            // `sp_property` rows. Its 销售属性组合 holds two entries ending in ";", which should give
            // two `sp_sellProperty` rows. The picture cell names p1, matching the `.tbi` file
            // written above.
            string csv = WriteFile("items.csv",
                "宝贝名称,宝贝类目,店铺类目,宝贝价格,宝贝数量,宝贝描述,新图片,商家编码,宝贝属性,销售属性组合\r\n"
                + "T恤,50000,,19.90,5,<p>纯棉</p>,p1:0:0:|;,A1,20000:1;1627207:1;1627207:2,19.9:2:A1-B:1627207:1;19.9:3:A1-W:1627207:2;\r\n"
                + "衬衫,50000,,59,1,,,B1,,\r\n");

            // The picture folder is passed without a trailing separator here, unlike the Paipai
            // test below.
            Import(new TaobaoCsvParseController(shopId, shopId, csv, ',', picDir, false, true));

            DataTable items = DbUtil.FindDtBySql("select * from sp_item where shopId={0} order by id", shopId);
            Assert.Equal(new[] { "T恤", "衬衫" }, items.Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            int id = (int)items.Rows[0]["id"];
            Assert.Equal(sortId, items.Rows[0]["spSortId"]);
            Assert.Equal(5, items.Rows[0]["nums"]);
            Assert.Equal("<p>纯棉</p>", DbUtil.GetStringBySql("select content from sp_itemContent where itemId={0}", id));
            string pic = DbUtil.GetStringBySql("select localPath from sp_pictures where itemId={0} and picIndex=0", id);
            // `localPath` is stored relative to the program folder, so reading it back proves the
            // picture's bytes were copied there.
            Assert.Equal("jpeg bytes", File.ReadAllText(Path.Combine(Application.StartupPath, pic)));
            Assert.Equal(3, DbUtil.GetIntBySql("select count(*) from sp_property where itemId={0}", id));
            Assert.Equal(2, DbUtil.GetIntBySql("select count(*) from sp_sellProperty where itemId={0}", id));
            Assert.Equal("成功导入了2条数据...", LastMessage);
        }
    
        [Fact]
        public void Taobao5Csv_TwoProductsAreImportedWithPictureAfterTheTwoLeadingLines()
        {
            int shopId = NewShop(1, "淘宝店");
            string picDir = Path.Combine(Dir, "pics");
            WriteFile("pics/p1.tbi", "jpeg bytes");
            // The file is written as UTF-16 with two lines before the header row, and the importer
            // must skip both to find the header.
            string csv = WriteFile("items.csv", "version 1.00\r\ntitle,cid\r\n"
                + "宝贝名称,店铺类目,出售方式,宝贝价格,宝贝数量,运费承担,放入仓库,新图片,数字ID\r\n"
                + "T恤,,1,19.90,5,1,2,p1:1:0:|;,1001\r\n"
                + "衬衫,,2,59,1,2,0,,1002\r\n", Encoding.Unicode);

            Import(new Taobao5CsvParseController(shopId, shopId, csv, ',', picDir, false, true));

            DataTable items = DbUtil.FindDtBySql("select * from sp_item where shopId={0} order by id", shopId);
            Assert.Equal(new[] { "T恤", "衬衫" }, items.Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            // Expected mappings, as the three assertions state: 出售方式 1 gives "b" and 2 gives "a";
            // 运费承担 1 gives "2" and 2 gives "1"; 放入仓库 passes through unchanged.
            Assert.Equal(new[] { "b", "a" }, items.Rows.Cast<DataRow>().Select(r => (string)r["sellType"]));
            Assert.Equal(new[] { "2", "1" }, items.Rows.Cast<DataRow>().Select(r => (string)r["shipWay"]));
            Assert.Equal(new[] { "2", "0" }, items.Rows.Cast<DataRow>().Select(r => (string)r["onSell"]));
            Assert.Equal("1001", items.Rows[0]["onLineKey"]);
            string pic = DbUtil.GetStringBySql("select localPath from sp_pictures where itemId={0}", items.Rows[0]["id"]);
            Assert.Equal("jpeg bytes", File.ReadAllText(Path.Combine(Application.StartupPath, pic)));
        }

        [Fact]
        public void TaobaoAndTaobao5Csv_AFileWithoutTheShopCategoryColumnIsImportedWhole()
        {
            int shopId = NewShop(1, "淘宝店");
            int taobaoShopId = NewShop(1, "淘宝店2");
            // Neither file has the 店铺类目 column, and each importer must still take the item and its
            // quantity of 5.
            string csv = WriteFile("items.csv", "version 1.00\r\ntitle,cid\r\n宝贝名称,宝贝价格,宝贝数量\r\nT恤,19.90,5\r\n", Encoding.Unicode);
            string taobaoCsv = WriteFile("taobao.csv", "宝贝名称,宝贝价格,宝贝数量\r\nT恤,19.90,5\r\n");

            Import(new Taobao5CsvParseController(shopId, shopId, csv, ',', null, false, true));
            Import(new TaobaoCsvParseController(taobaoShopId, taobaoShopId, taobaoCsv, ',', null, false, true));

            Assert.Equal(5, DbUtil.GetIntBySql("select nums from sp_item where shopId={0}", shopId));
            Assert.Equal(5, DbUtil.GetIntBySql("select nums from sp_item where shopId={0}", taobaoShopId));
        }

        [Fact]
        public void Taobao5Csv_AReimportWhosePictureFileIsGone_KeepsTheStoredPicture()
        {
            int shopId = NewShop(1, "淘宝店");
            string picDir = Path.Combine(Dir, "pics");
            string file = WriteFile("pics/p1.tbi", "jpeg bytes");
            string csv = WriteFile("items.csv", "version 1.00\r\ntitle,cid\r\n宝贝名称,店铺类目,新图片,数字ID\r\nT恤,,p1:1:0:|;,1001\r\n", Encoding.Unicode);
            Import(new Taobao5CsvParseController(shopId, shopId, csv, ',', picDir, false, true));
            // The source picture is removed before importing again, with the last flag now false.
            File.Delete(file);

            Import(new Taobao5CsvParseController(shopId, shopId, csv, ',', picDir, false, false));

            // The query has no filter, and the picture row it reads must still point to a file
            // holding the first import's bytes.
            string pic = DbUtil.GetStringBySql("select localPath from sp_pictures");
            Assert.Equal("jpeg bytes", File.ReadAllText(Path.Combine(Application.StartupPath, pic)));
        }

        [Fact]
        public void PaipaiCsv_TwoProductsAreImportedWithPictureDescriptionShopCategoryAndStock()
        {
            int shopId = NewShop(2, "拍拍店");
            int sortId = Insert("sys_shopSort", "shopId", shopId, "sortName", "上衣", "keys", "3");
            // The trailing separator here differs from the Taobao tests, where the folder is
            // passed without one.
            string picDir = Path.Combine(Dir, "pics") + Path.DirectorySeparatorChar;
            WriteFile("pics/A.jpg", "jpeg bytes");
            // The description file is written in code page 936, the same encoding as the CSV.
            WriteFile("pics/d1.htm", "<p>纯棉</p>", Encoding.GetEncoding(936));
            // The `Replace` call leaves ";" between the two stock entries in the written XML.
            WriteFile("pics/s1.xml", "<Stock StockProp=\"0#颜色:黑色~A1-B,19.9,2,|1#颜色:白色~A1-W,19.9,3,\" />".Replace("|", ";"));
            string csv = WriteFile("items.csv",
                "商品名称,店铺类目,出售方式,商品数量,价格,购买限制,商品详情,图片,商家编码,商品类目,库存属性\r\n"
                + "T恤,4,b,5,19.90,2,d1.htm,A.jpg,A1,,s1.xml\r\n"
                + "衬衫,0,a,1,59,0,,,B1,,\r\n", Encoding.GetEncoding(936));

            Import(new PaipaiCsvParseController(shopId, shopId, csv, ',', picDir, false, true));

            DataTable items = DbUtil.FindDtBySql("select * from sp_item where shopId={0} order by id", shopId);
            Assert.Equal(new[] { "T恤", "衬衫" }, items.Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            int id = (int)items.Rows[0]["id"];
            // The shop category ids are stored wrapped in commas, e.g. ",12," for sort 12.
            Assert.Equal("," + sortId + ",", items.Rows[0]["shopSortIds"]);
            Assert.Equal(5, items.Rows[0]["nums"]);
            Assert.Equal("<p>纯棉</p>", DbUtil.GetStringBySql("select content from sp_itemContent where itemId={0}", id));
            string pic = DbUtil.GetStringBySql("select localPath from sp_pictures where itemId={0}", id);
            Assert.Equal("jpeg bytes", File.ReadAllText(Path.Combine(Application.StartupPath, pic)));
            // Each stored `sellProInfos` value is split on ':' and its first two segments are
            // dropped, so a value "x:y:颜色:黑色" compares as "颜色:黑色".
            Assert.Equal(new[] { "颜色:黑色", "颜色:白色" }, DbUtil.FindDtBySql("select sellProInfos from sp_sellProperty where itemId={0} order by id", id)
                .Rows.Cast<DataRow>().Select(r => string.Join(":", ((string)r[0]).Split(':').Skip(2))));
        }
    }
}
