/*
 * Seeds the platform side with delivery addresses and ship templates for several sellers and two
 * platforms. It then checks that downloading for a shop on platform 1 keeps only its own seller's
 * records on its own platform. It also checks that the download returns the number stored and that
 * the shop's earlier templates are replaced.
 */
using System.Linq;
using DataUtil;
using NetShop.Client.Service;
using NetShopClientService;
using NetShopEngine;
using Xunit;

namespace NetShop.Tests
{
    public class ShipDownloadTests : OrderTestBase
    {
        [Fact]
        public void AShopsAddressesAndFreightTemplates_AreDownloadedFromItsPlatform_ReplacingThoseItHad()
        {
            int shopId = AddShop(1);
            // An old template that the download must replace, since only 101 is expected
            // afterwards.
            new Entity("sys_shipTpl") { ["shopId"] = shopId, ["code"] = "old", ["name"] = "旧模板" }.Insert();
            PlatformApi.Post("Taobao", "deliveryAddresses", new { sellerId = "seller1", addressType = 1, contact = "王五", province = "浙江省", city = "杭州市", streetAddress = "文三路2号", mobile = "13900000000", isDefault = true });
            PlatformApi.Post("Taobao", "deliveryAddresses", new { sellerId = "seller1", addressType = 2, contact = "退货组", province = "浙江省", city = "杭州市", streetAddress = "文三路3号" });
            // This address of another seller must be ignored, and so must the Paipai template
            // below.
            PlatformApi.Post("Taobao", "deliveryAddresses", new { sellerId = "other", addressType = 1, contact = "别人" });
            PlatformApi.Post("Taobao", "shipTemplates", new { sellerId = "seller1", code = "101", name = "包邮" });
            PlatformApi.Post("Paipai", "shipTemplates", new { sellerId = "seller1", code = "201", name = "拍拍模板" });

            // Each download returns the number of rows saved: two addresses of seller1 and one
            // Taobao template.
            Assert.Equal(2, new DownloadShipAddressService().DownloadShipAddress(shopId));
            Assert.Equal(1, new DownloadShipTemplateService().DownloadShipTemplate(shopId));

            Entity sender = new Entity("sys_deliveryAddress").GetFirstByWhere("shopId={0} and isDefault=1", shopId);
            Assert.Equal("王五", sender.GetString("contact"));
            // The default address keeps addressType 1, and the type 2 address holds only the
            // return contact.
            Assert.Equal(1, sender.GetInt("addressType"));
            Assert.Equal(new[] { "退货组" }, new Entity("sys_deliveryAddress").FindByWhere("shopId={0} and addressType=2", shopId).Select(e => e.GetString("contact")));
            Assert.Equal(new[] { "101 包邮" }, new Entity("sys_shipTpl").FindByWhere("shopId={0}", shopId).Select(e => e.GetString("code") + " " + e.GetString("name")));
        }
    }
}
