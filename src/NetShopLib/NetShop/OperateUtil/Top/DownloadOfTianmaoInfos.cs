using System.Collections.Generic;
using DataUtil;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace NetShop.OperateUtil.Top
{
    /// <summary>
    /// Downloads a Tmall shop's brands and standard products from the Taobao open platform and
    /// keeps them per shop (sys_tmallBrand, sys_tmallProduct).
    /// </summary>
    public class DownloadOfTianmaoInfos
    {
        /// <summary>
        /// Replaces the shop's brands by those the platform holds for its account.
        /// </summary>
        public bool DoanloadOfBrandAndSave(int shopId)
        {
            return Download(shopId, "tmallBrands", "sys_tmallBrand");
        }

        /// <summary>
        /// Replaces the shop's standard products by those the platform holds for its account.
        /// </summary>
        public bool DownloadProduct(int shopId)
        {
            return Download(shopId, "tmallProducts", "sys_tmallProduct");
        }

        private static bool Download(int shopId, string collection, string table)
        {
            Entity shop = new Entity("sys_shop").FindByKey(shopId);
            if (shop == null) return false;
            JArray list = PlatformApi.Query(SysInfoGetter.GetSysNameByEnum(SysInfoEnum.TAOBAO), collection,
                new Dictionary<string, object> { { "account", shop.GetString("userName") } });
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                new Entity(table, helper).DeleteByWhere("shopId={0}", shopId);
                foreach (JObject o in list)
                {
                    Entity e = new Entity(table, helper);
                    e["shopId"] = shopId;
                    e["code"] = (string)o["code"];
                    e["name"] = (string)o["name"];
                    e["brandCode"] = (string)o["brandCode"];
                    e.Insert();
                }
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
            return true;
        }
    }
}
