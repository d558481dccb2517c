using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace NetShopEngine
{
    /// <summary>
    /// Lists what a download task takes from a platform: the products ("items"), the orders
    /// ("orders") or the complaints ("complains") of the seller account whose fields hold every condition's value; a condition's
    /// code is the field's name, and a field may hold several values joined by commas. Gives one
    /// table "list" of the records' keys and names.
    /// </summary>
    public class DownloadOperater : BaseOperater
    {
        public DownloadOperater(SysInfoEnum sysInfo) : base(sysInfo)
        {
        }

        public override DataSet Gather(SysInfoEnum sysInfo, string account, ContentTypeEnum contentType,
            DataOpeType dataOpeType, GatherConditionDictionary conditions)
        {
            if (string.IsNullOrEmpty(account))
            {
                throw new InvalidOperationException("店铺没有店铺编号，无法读取平台数据");
            }
            bool isOrder = contentType == ContentTypeEnum.OrderInfo;
            bool isComplain = contentType == ContentTypeEnum.Complain;
            JArray records = PlatformApi.Query(Site, isComplain ? "complains" : isOrder ? "orders" : "items", new Dictionary<string, object> { { "sellerId", account } });
            DataTable dt = new DataTable("list");
            dt.Columns.Add("key");
            dt.Columns.Add("name");
            foreach (JObject r in records)
            {
                if (conditions.Values.All(c => Holds(r, c)))
                {
                    dt.Rows.Add((string)r["id"], (string)r[isOrder || isComplain ? "buyerNick" : "name"]);
                }
            }
            DataSet ds = new DataSet();
            ds.Tables.Add(dt);
            return ds;
        }

        private static bool Holds(JObject record, GatherCondition condition)
        {
            if (string.IsNullOrEmpty(condition.ConditionValue))
            {
                return true;
            }
            JToken field = record[condition.Code];
            string values = field == null || field.Type == JTokenType.Null ? "" : field.ToString();
            return values.Split(',').Any(v => string.Equals(v.Trim(), condition.ConditionValue, StringComparison.OrdinalIgnoreCase));
        }
    }
}
