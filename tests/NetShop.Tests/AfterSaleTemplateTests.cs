/*
 * Checks that downloading a shop's after-sale templates replaces the stored set with the templates
 * its platform holds for that shop's seller. It does this by downloading twice, with a template
 * deleted on the platform in between.
 */
using System.Data;
using System.Linq;
using NetShop.Client.Controller;
using NetShop.Client.Service;
using NetShopEngine;
using Xunit;

namespace NetShop.Tests
{
    public class AfterSaleTemplateTests : OrderTestBase
    {
        [Fact]
        public void Download_ReplacesTheShopsTemplatesWithThoseItsPlatformHolds()
        {
            int shopId = AddShop(1);
            // Two templates belong to seller1 and one to seller2, so the first download counting 2
            // shows that seller2's template is not taken.
            PlatformApi.Post("Taobao", "afterSaleTemplates", new { id = "101", sellerId = "seller1", name = "七天无理由退换" });
            PlatformApi.Post("Taobao", "afterSaleTemplates", new { id = "102", sellerId = "seller1", name = "一年保修" });
            PlatformApi.Post("Taobao", "afterSaleTemplates", new { id = "201", sellerId = "seller2", name = "别家的" });
            DownloadAfterSaleTemplateService service = new DownloadAfterSaleTemplateService();

            Assert.Equal(2, service.DownloadAfterSaleTemplate(shopId));
            // The second download returns 1 and the list read back holds only 101, so 102 was
            // removed locally rather than kept beside the new set.
            PlatformApi.Delete("Taobao", "afterSaleTemplates", "102");
            Assert.Equal(1, service.DownloadAfterSaleTemplate(shopId));

            DataTable dt = new ShopController().OnGetAfterSaleTemplate(shopId);
            Assert.Equal(new object[] { "101:七天无理由退换" }, dt.Rows.Cast<DataRow>().Select(r => r["code"] + ":" + r["name"]));
        }
    }
}
