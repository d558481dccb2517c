using System;
using CommonUtil;
using DataUtil;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace NetShop.OperateUtil
{
    /// <summary>
    /// Downloads one complaint of a shop from its platform into bill_complain, found again by its
    /// code, with the messages the platform holds that are not here yet (the shop's own as 卖家,
    /// counted as sent). The platform's complaint ("complains"): id (the complaint code),
    /// sellerId, tid (the order code), buyerNick, type (the type's name), typeValue, status
    /// ("tszt"), content, created, messages [{sender, content, created}].
    /// </summary>
    public class ComplainDownload
    {
        /// <summary>
        /// Downloads the shop's complaint of the code key; gives its id here.
        /// </summary>
        public int Download(Entity shop, string key)
        {
            int shopId = shop.GetInt("id");
            string sellerId = shop.GetString("sellerId");
            JObject c = PlatformApi.Get(SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(shop.GetInt("sysId"))), "complains", key);
            if (c == null || (string)c["sellerId"] != sellerId)
            {
                throw new InvalidOperationException("平台上没有这个投诉: " + key);
            }
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                Entity complain = new Entity("bill_complain", helper).GetFirstByWhere("shopId={0} and complainCode={1}", shopId, key) ?? new Entity("bill_complain", helper);
                complain["shopId"] = shopId;
                complain["complainCode"] = key;
                complain["orderCode"] = (string)c["tid"];
                complain["bill_order_id"] = DataConvert.ToInt(helper.ExecuteScalar("select id from bill_order where shopId={0} and orderCode={1}", shopId, (string)c["tid"] ?? ""));
                complain["buyerNick"] = (string)c["buyerNick"];
                complain["complainType"] = (string)c["type"];
                complain["complainTypeValue"] = (int?)c["typeValue"] ?? 0;
                complain["complainState"] = (string)c["status"];
                complain["content"] = (string)c["content"];
                complain["createTime"] = (DateTime?)c["created"];
                if (complain["id"] == null)
                {
                    complain.Insert();
                }
                else
                {
                    complain.UpdateByKey();
                }
                int complainId = complain.GetInt("id");
                foreach (JObject m in (JArray)c["messages"] ?? new JArray())
                {
                    string sender = (string)m["sender"] == sellerId ? "卖家" : (string)m["sender"];
                    string content = (string)m["content"];
                    if (new Entity("bill_complainMessage", helper).CountByWhere("complainId={0} and sender={1} and content={2}", complainId, sender, content) > 0)
                    {
                        continue;
                    }
                    Entity message = new Entity("bill_complainMessage", helper);
                    message["complainId"] = complainId;
                    message["sender"] = sender;
                    message["content"] = content;
                    message["createTime"] = (DateTime?)m["created"];
                    message["isUpload"] = 1;
                    message.Insert();
                }
                helper.Commit();
                return complainId;
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }
    }
}
