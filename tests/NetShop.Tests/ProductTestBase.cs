using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;

namespace NetShop.Tests
{
    /// <summary>
    /// Shops, shop categories and products made the way the program makes them.
    /// </summary>
    public abstract class ProductTestBase : TestBase
    {
        /// <summary>
        /// The importers and the product saves copy pictures under the program's folder, the
        /// exporters read them from there: both folders of the test user go when the test ends.
        /// </summary>
        public override void Dispose()
        {
            foreach (string folder in new[] { Application.StartupPath, AppConfig.CurrentDomainDirectory })
            {
                string pics = Path.Combine(folder, "pic", "tester");
                if (Directory.Exists(pics)) Directory.Delete(pics, true);
            }
            base.Dispose();
        }

        protected static int NewShopSort(int shopId, string sortName)
        {
            Entity sort = new Entity("sys_shopSort");
            sort["shopId"] = shopId;
            sort["sortName"] = sortName;
            return sort.Insert();
        }

        /// <summary>
        /// A product made the way the product form makes it: the row, then its description, in one transaction.
        /// </summary>
        protected static int NewProduct(int shopId, string name, string code = null, string content = "<p>desc</p>", Dictionary<int, string> shopSorts = null)
        {
            ProductDetailController controller = new ProductDetailController();
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            Entity item = new Entity("sp_item");
            item["shopId"] = shopId;
            item["name"] = name;
            item["code"] = code;
            item["price"] = 12.5m;
            item["nums"] = 3;
            int id = controller.Insert(helper, false, item, shopSorts, new List<PictureInfo>());
            controller.UpdateContent(helper, false, item, content);
            helper.Commit();
            return id;
        }
    }
}
