using System;
using System.Collections.Generic;
using DataUtil;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Downloads a shop's freight templates (运费模板) from its platform (collection shipTemplates,
    /// by the shop's seller id) into sys_shipTpl, which the products' freight settings choose from.
    /// </summary>
    public class DownloadShipTemplateService : BaseService
    {
        /// <summary>
        /// Replaces the shop's freight templates by those the platform holds; the number downloaded.
        /// </summary>
        public int DownloadShipTemplate(int shopId)
        {
            Entity shop = GetShopEntityByShopId(shopId);
            if (shop == null)
            {
                throw new Exception("店铺不存在");
            }
            return DownloadShopRecords(shop, "shipTemplates", "sys_shipTpl", (e, o) =>
            {
                e["code"] = (string)o["code"];
                e["name"] = (string)o["name"];
            });
        }

        /// <summary>
        /// Replaces the shop's rows of the table by the records that its platform's collection
        /// holds for the shop's seller, each row with the shop's id and what fill takes from its
        /// record; the number downloaded.
        /// </summary>
        internal static int DownloadShopRecords(Entity shop, string collection, string table, Action<Entity, JObject> fill)
        {
            int shopId = shop.GetInt("id");
            JArray list = PlatformApi.Query(SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(shop.GetInt("sysId"))), collection,
                new Dictionary<string, object> { { "sellerId", shop.GetString("sellerId") ?? "" } });
            InTransaction(helper =>
            {
                new Entity(table, helper).DeleteByWhere("shopId={0}", shopId);
                foreach (JObject o in list)
                {
                    Entity e = new Entity(table, helper);
                    e["shopId"] = shopId;
                    fill(e, o);
                    e.Insert();
                }
                return true;
            });
            return list.Count;
        }
    }
}
