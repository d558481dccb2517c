using System.Collections.Generic;
using DataUtil;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace NetShop.Client.Service
{
    /// <summary>
    /// A shop's after-sale templates, taken from its platform (collection "afterSaleTemplates":
    /// id, sellerId, name) into sys_afterSaleTpl (code the platform's id).
    /// </summary>
    public class DownloadAfterSaleTemplateService : BaseService
    {
        /// <summary>
        /// Replaces the shop's templates with those its platform holds for its seller; gives their
        /// number.
        /// </summary>
        public int DownloadAfterSaleTemplate(int shopId)
        {
            Entity shop = GetShopEntityByShopId(shopId);
            JArray templates = PlatformApi.Query(SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(shop.GetInt("sysId"))), "afterSaleTemplates",
                new Dictionary<string, object> { { "sellerId", shop.GetString("sellerId") ?? "" } });
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                helper.ExecuteNonQuery("delete from sys_afterSaleTpl where shopId={0}", shopId);
                foreach (JObject t in templates)
                {
                    Entity e = new Entity("sys_afterSaleTpl", helper);
                    e["shopId"] = shopId;
                    e["code"] = (string)t["id"];
                    e["name"] = (string)t["name"];
                    e.Insert();
                }
                helper.Commit();
                return templates.Count;
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }
    }
}
