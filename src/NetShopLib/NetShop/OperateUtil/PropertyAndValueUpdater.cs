/*
 * Lists the categories marked as downloaded and refreshes one category's properties. The category
 * row gives its platform, and that platform's current properties are queried. One transaction then
 * replaces the category's stored properties and creates or updates its download record. A failure
 * inside the transaction rolls it back and rethrows.
 */
using System.Collections.Generic;
using DataUtil;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace NetShop.OperateUtil
{
    /// <summary>
    /// Downloads a category's properties and their values again from its platform.
    /// </summary>
    public class PropertyAndValueUpdater
    {
        /// <summary>
        /// The categories whose properties were downloaded before.
        /// </summary>
        public IList<Entity> GetentPropertyInfoList()
        {
            // ReDownProperty writes downloadState=1, so a category it has refreshed appears here.
            return new Entity("sys_downloadPropertyInfo").FindByWhere("downloadState=1");
        }

        /// <summary>
        /// Replaces the category's stored properties by those its platform holds now.
        /// </summary>
        public void ReDownProperty(int sortId)
        {
            Entity sort = new Entity("sys_sysSort").FindByKey(sortId);
            if (sort == null) return;
            int sysId = sort.GetInt("sysId");
            // The query runs before the transaction begins, so a failing platform call leaves the
            // stored properties as they were.
            JArray properties = PlatformApi.Query(SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(sysId)), "properties", new Dictionary<string, object> { { "sortId", sortId } });
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                // Deleting in the same transaction as the inserts makes the stored set match the
                // platform's list; an empty list leaves the category with none.
                new Entity("sys_sysProperty", helper).DeleteByWhere("sortId={0}", sortId);
                foreach (JObject p in properties)
                {
                    Entity e = new Entity("sys_sysProperty", helper);
                    e["sysId"] = sysId;
                    e["sortId"] = sortId;
                    e["name"] = (string)p["name"];
                    e["keys"] = (string)p["keys"];
                    e["value"] = (string)p["value"];
                    e.Insert();
                }
                Entity info = new Entity("sys_downloadPropertyInfo", helper).GetFirstByWhere("sortId={0}", sortId) ?? new Entity("sys_downloadPropertyInfo", helper);
                info["sortId"] = sortId;
                info["downloadState"] = 1;
                info["updateState"] = 1;
                info["latestUpdateTime"] = System.DateTime.Now;
                // A record found by sortId carries its id and is updated; a new one has no id yet
                // and is inserted.
                if (info["id"] == null) info.Insert();
                else info.UpdateByKey();
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }
    }
}
