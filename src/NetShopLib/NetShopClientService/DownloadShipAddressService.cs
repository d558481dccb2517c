using System;
using System.Collections.Generic;
using DataUtil;
using NetShopEngine;
using Newtonsoft.Json.Linq;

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
            JArray list = PlatformApi.Query(SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(shop.GetInt("sysId"))), "deliveryAddresses",
                new Dictionary<string, object> { { "sellerId", shop.GetString("sellerId") ?? "" } });
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                new Entity("sys_deliveryAddress", helper).DeleteByWhere("shopId={0}", shopId);
                foreach (JObject o in list)
                {
                    Entity e = new Entity("sys_deliveryAddress", helper);
                    e["shopId"] = shopId;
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
                    e.Insert();
                }
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
            return list.Count;
        }
    }
}
