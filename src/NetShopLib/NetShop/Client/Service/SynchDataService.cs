using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShop.Amazon.Domain;
using NetShop.Client.Domain;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace NetShop.Client.Service
{
    /// <summary>
    /// A shop's sync downloads: the platform keeps, per shop account and kind of data, a sync
    /// record (collection "synch") that it downloads for; sys_synchData holds its local twin.
    /// The platform also lists the data deleted there (collection "synchDelete").
    /// </summary>
    public class SynchDataService : BaseService
    {
        public DataTable GetShopSynchDataByShopId(int shopId, int state)
        {
            return DbUtil.FindDtBySql("select * from sys_synchData where shopId={0} and state={1} order by id", shopId, state);
        }

        /// <summary>
        /// The data of the shop that the platform reports deleted and that is not yet done here.
        /// </summary>
        public DataTable GetSynchDeleteData(int shopId, int contentType)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("id");
            dt.Columns.Add("dataKey");
            dt.Columns.Add("name");
            foreach (JObject o in PendingDeletes(shopId, contentType))
            {
                dt.Rows.Add((string)o["id"], (string)o["dataKey"], (string)o["name"]);
            }
            return dt;
        }

        /// <summary>
        /// Tells the platform that the shop's reported deletions are done; gives their number.
        /// </summary>
        public int SetSynchDeleteOK(int shopId, int contentType)
        {
            string site = Site(GetShopEntityByShopId(shopId));
            JArray list = PendingDeletes(shopId, contentType);
            foreach (JObject o in list)
            {
                PlatformApi.Put(site, "synchDelete", (string)o["id"], new { state = 1 });
            }
            return list.Count;
        }

        private JArray PendingDeletes(int shopId, int contentType)
        {
            Entity shop = GetShopEntityByShopId(shopId);
            return PlatformApi.Query(Site(shop), "synchDelete", new Dictionary<string, object>
            {
                { "account", shop.GetString("userName") }, { "contentType", contentType }, { "state", 0 }
            });
        }

        public string GetSynchStateName(int flag)
        {
            switch ((SynchStateEnum)flag)
            {
                case SynchStateEnum.Closed: return "已关闭";
                case SynchStateEnum.Open: return "已开启";
                case SynchStateEnum.Expired: return "已过期";
                default: return "";
            }
        }

        /// <summary>
        /// Opens the shop's sync download of the kind of data on its platform, in the sync record
        /// dataId (0: a new one); gives the reason when it fails, else null.
        /// </summary>
        public string OpenSynchDownload(Entity shop, int contentType, int dataId)
        {
            return Open(shop, contentType, dataId, new JObject());
        }

        /// <summary>
        /// As OpenSynchDownload, with the Amazon keys of the shop, which the platform downloads with.
        /// </summary>
        public string OpenSynchDownloadAmazon(Entity shop, int contentType, int dataId)
        {
            return Open(shop, contentType, dataId, JObject.FromObject(AmazonAccount.FromShop(shop)));
        }

        private string Open(Entity shop, int contentType, int dataId, JObject record)
        {
            try
            {
                Entity data = dataId > 0 ? new Entity("sys_synchData").FindByKey(dataId) : null;
                if (data == null) data = new Entity("sys_synchData");
                if (data["synchKey"] != null) record["id"] = data.GetString("synchKey");
                record["account"] = shop.GetString("userName");
                record["shopName"] = shop.GetString("name");
                record["contentType"] = contentType;
                record["state"] = (int)SynchStateEnum.Open;
                JObject answer = PlatformApi.Post(Site(shop), "synch", record.ToString());
                data["shopId"] = shop.GetInt("id");
                data["contentType"] = contentType;
                data["state"] = (int)SynchStateEnum.Open;
                data["synchKey"] = (string)answer["id"];
                data["openTime"] = DateTime.Now;
                if (data["id"] == null) data.Insert();
                else data.UpdateByKey();
                return null;
            }
            catch (Exception ex)
            {
                ExceptionLog.WriteLog(ex, "开启同步下载失败");
                return "开启同步下载失败：" + ex.Message;
            }
        }

        /// <summary>
        /// Closes the sync download of the record; gives the reason when it fails, else null.
        /// </summary>
        public string CloseSynchDownload(int dataId)
        {
            try
            {
                Entity data = new Entity("sys_synchData").FindByKey(dataId);
                if (data == null) return "同步记录不存在";
                PlatformApi.Put(Site(GetShopEntityByShopId(data.GetInt("shopId"))), "synch", data.GetString("synchKey"), new { state = (int)SynchStateEnum.Closed });
                data["state"] = (int)SynchStateEnum.Closed;
                data["closeTime"] = DateTime.Now;
                data.UpdateByKey();
                return null;
            }
            catch (Exception ex)
            {
                ExceptionLog.WriteLog(ex, "关闭同步下载失败");
                return "关闭同步下载失败：" + ex.Message;
            }
        }

        /// <summary>
        /// Deletes the shop's sync records of the ids (the expired ones the screen lists).
        /// </summary>
        public void DeleteExpiredData(List<int> lstDataId, int shopId, int contentType)
        {
            if (lstDataId == null || lstDataId.Count == 0) return;
            DbUtil.ExecuteSql("delete from sys_synchData where shopId={0} and contentType={1} and id in (" + string.Join(",", lstDataId.Select(i => i.ToString())) + ")", shopId, contentType);
        }

        /// <summary>
        /// Reads again the state of the user's open sync downloads; one the platform no longer
        /// keeps has expired.
        /// </summary>
        public void UpdateSynchState()
        {
            IList<Entity> list = new Entity("sys_synchData").FindByWhere("state={0} and shopId in (select id from sys_shop where sszgUserName={1})", (int)SynchStateEnum.Open, UserName);
            foreach (Entity data in list)
            {
                JObject remote = PlatformApi.Get(Site(GetShopEntityByShopId(data.GetInt("shopId"))), "synch", data.GetString("synchKey"));
                int state = remote == null ? (int)SynchStateEnum.Expired : DataConvert.ToInt(remote["state"]);
                if (state == data.GetInt("state")) continue;
                data["state"] = state;
                data.UpdateByKey();
            }
        }

        private static string Site(Entity shop)
        {
            return SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(shop["sysId"]));
        }
    }
}
