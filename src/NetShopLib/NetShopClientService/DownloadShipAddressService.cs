using System;
using DataUtil;
using NetShop.Client.Service;

namespace NetShopClientService
{
    /// <summary>
    /// Downloads a shop's delivery and return addresses from its platform (collection
    /// deliveryAddresses, by the shop's seller id) into its address library (sys_deliveryAddress).
    /// </summary>
    public class DownloadShipAddressService : BaseService
    {
        /// <summary>
        /// Replaces the shop's addresses by those the platform holds; the number downloaded.
        /// </summary>
        public int DownloadShipAddress(int shopId)
        {
            Entity shop = GetShopEntityByShopId(shopId);
            if (shop == null)
            {
                throw new Exception("店铺不存在");
            }
            return DownloadShipTemplateService.DownloadShopRecords(shop, "deliveryAddresses", "sys_deliveryAddress", (e, o) =>
            {
                e["addressType"] = (int?)o["addressType"];
                e["contact"] = (string)o["contact"];
                e["province"] = (string)o["province"];
                e["city"] = (string)o["city"];
                e["streetAddress"] = (string)o["streetAddress"];
                e["zip"] = (string)o["zip"];
                e["telephone"] = (string)o["telephone"];
                e["mobile"] = (string)o["mobile"];
                e["companyName"] = (string)o["companyName"];
                e["isDefault"] = (bool?)o["isDefault"] == true ? 1 : 0;
            });
        }
    }
}
