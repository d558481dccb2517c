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
            JArray list = PlatformApi.Query(SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(shop.GetInt("sysId"))), "shipTemplates",
                new Dictionary<string, object> { { "sellerId", shop.GetString("sellerId") ?? "" } });
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                new Entity("sys_shipTpl", helper).DeleteByWhere("shopId={0}", shopId);
                foreach (JObject o in list)
                {
                    Entity e = new Entity("sys_shipTpl", helper);
                    e["shopId"] = shopId;
                    e["code"] = (string)o["code"];
                    e["name"] = (string)o["name"];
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
