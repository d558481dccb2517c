using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The records of a download task (sys_downloadTaskDetail): a page of them by state, the
    /// counts by state, what changed since the list was last read, and the actions on single
    /// records (stop, start again, download again, delete), after which the task follows.
    /// </summary>
    public class DownloadDetailService : BaseService
    {
        private const string DetailColumns = @"select d.id, d.taskId, d.dataKey, d.dataName, d.dataId, d.state, e.name as stateName, d.msg, d.modifyTime
            from sys_downloadTaskDetail d inner join sys_downloadTask t on t.id=d.taskId
            left join sys_sysEnum e on e.sysId=0 and e.code={0} and e.value=cast(d.state as text)
            where d.taskId={1}";

        private static List<object> DetailArgs(DownloadDetailDTO dto, string shopId)
        {
            return new List<object> { "xzzt", dto.TaskId, DataConvert.ToInt(shopId) };
        }

        private static string ShopWhere(string shopId)
        {
            return string.IsNullOrEmpty(shopId) ? "" : " and t.shopId={2}";
        }

        /// <summary>
        /// The condition of the list's state (0 for all), over the record d.
        /// </summary>
        private static string StateWhere(DownloadDetailDTO dto, List<object> args)
        {
            if (dto.State <= 0)
            {
                return "1=1";
            }
            args.Add(dto.State);
            return "d.state={" + (args.Count - 1) + "}";
        }

        /// <summary>
        /// The page of the task's records of the list's state.
        /// </summary>
        public DataTable GetDownloadDetailByDownloadDetailDTO(DownloadDetailDTO downloadDetailDTO)
        {
            List<object> args = DetailArgs(downloadDetailDTO, null);
            string where = StateWhere(downloadDetailDTO, args);
            int pageSize = downloadDetailDTO.PageSize > 0 ? downloadDetailDTO.PageSize : 20;
            args.Add(pageSize);
            args.Add((Math.Max(1, downloadDetailDTO.PageIndex) - 1) * pageSize);
            return DbUtil.FindDtBySql(DetailColumns + " and " + where + " order by d.id limit {" + (args.Count - 2) + "} offset {" + (args.Count - 1) + "}", args.ToArray());
        }

        /// <summary>
        /// The number of the task's records by state, and of all of them under 0.
        /// </summary>
        public Dictionary<int, int> GetCountByDownloadDetailDTO(DownloadDetailDTO downloadDetailDTO)
        {
            Dictionary<int, int> counts = new Dictionary<int, int> { { 0, 0 } };
            foreach (DataRow row in DbUtil.FindDtBySql("select state, count(*) from sys_downloadTaskDetail where taskId={0} group by state", downloadDetailDTO.TaskId).Rows)
            {
                counts[DataConvert.ToInt(row[0])] = DataConvert.ToInt(row[1]);
                counts[0] += DataConvert.ToInt(row[1]);
            }
            return counts;
        }

        /// <summary>
        /// The task's records of the ids (joined by commas) as they are now; of the shop's task
        /// only, when a shop is given.
        /// </summary>
        public DataTable GetDownlloadDetail(DownloadDetailDTO downloadDetailDTO, string ids, string shopId)
        {
            string list = string.Join(",", (ids ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => DataConvert.ToInt(s)));
            return DbUtil.FindDtBySql(DetailColumns + ShopWhere(shopId) + " and d.id in (" + (list.Length == 0 ? "0" : list) + ") order by d.id",
                DetailArgs(downloadDetailDTO, shopId).ToArray());
        }

        /// <summary>
        /// The task's records of the list's state that changed since the list was last read.
        /// </summary>
        public DataTable GetDownloadStateChangeDetail(DownloadDetailDTO downloadDetailDTO, string shopId)
        {
            List<object> args = DetailArgs(downloadDetailDTO, shopId);
            string where = StateWhere(downloadDetailDTO, args);
            args.Add(downloadDetailDTO.LastRefreshTime);
            return DbUtil.FindDtBySql(DetailColumns + ShopWhere(shopId) + " and " + where + " and d.modifyTime>{" + (args.Count - 1) + "} order by d.id", args.ToArray());
        }

        /// <summary>
        /// The ids of the task's records that changed since the list was last read into another
        /// state than the list's.
        /// </summary>
        public DataTable GetDownloadStateChangeDetailNeddDel(DownloadDetailDTO downloadDetailDTO, string shopId)
        {
            List<object> args = DetailArgs(downloadDetailDTO, shopId);
            string where = StateWhere(downloadDetailDTO, args);
            args.Add(downloadDetailDTO.LastRefreshTime);
            return DbUtil.FindDtBySql("select id from (" + DetailColumns + ShopWhere(shopId) + " and not (" + where + ") and d.modifyTime>{" + (args.Count - 1) + "})", args.ToArray());
        }

        public void SaveDownloadState(DownloadDetailDTO downloadDetailDTO, int detailId, int state)
        {
            DbUtil.ExecuteSql("update sys_downloadTaskDetail set state={0}, modifyTime={1} where id={2}", state, DateTime.Now, detailId);
        }

        /// <summary>
        /// The record is downloaded again, whatever its state.
        /// </summary>
        public void RestartDownload(DownloadDetailDTO downloadDetailDTO, int detailId)
        {
            DbUtil.ExecuteSql("update sys_downloadTaskDetail set state={0}, dataId=0, msg=null, modifyTime={1} where id={2}", (int)DownloadStateEnum.Wait, DateTime.Now, detailId);
        }

        public void DeleteDownload(DownloadDetailDTO downloadDetailDTO, int detailId)
        {
            new Entity("sys_downloadTaskDetail").DeleteByKey(detailId);
        }

        /// <summary>
        /// A task that has ended (finished, stopped or paused) waits for the engine again when it
        /// has waiting records.
        /// </summary>
        public void UpdateTask(DownloadDetailDTO downloadDetailDTO)
        {
            DbUtil.ExecuteSql("update sys_downloadTask set state={0}, modifyTime={1} where id={2} and state in ({3},{4},{5})"
                + " and exists (select 1 from sys_downloadTaskDetail where taskId={2} and state={6})",
                (int)DownloadStateEnum.WAIT, DateTime.Now, downloadDetailDTO.TaskId, (int)DownloadStateEnum.STOPED,
                (int)DownloadStateEnum.SERVER_PAUSE, (int)DownloadStateEnum.FINISH, (int)DownloadStateEnum.Wait);
        }

        /// <summary>
        /// Whether the task is a product task with records.
        /// </summary>
        public bool SelectData(string downloadTaskId)
        {
            return DbUtil.GetIntBySql("select count(*) from sys_downloadTaskDetail d inner join sys_downloadTask t on t.id=d.taskId where t.id={0} and t.contentType={1}",
                DataConvert.ToInt(downloadTaskId), (int)ContentTypeEnum.Product) > 0;
        }

        /// <summary>
        /// The platform id of the shop's product that has the SKU; "" when none has.
        /// </summary>
        public string GetItemIdBySkuId(string skuid, int shopid)
        {
            Entity shop = GetShopEntityByShopId(shopid);
            if (shop == null)
            {
                return "";
            }
            JArray items = PlatformApi.Query(SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(shop.GetInt("sysId"))), "items",
                new Dictionary<string, object> { { "sellerId", shop.GetString("sellerId") ?? "" } });
            foreach (JObject item in items)
            {
                if (((JArray)item["skus"] ?? new JArray()).Any(s => (string)s["id"] == skuid))
                {
                    return (string)item["id"];
                }
            }
            return "";
        }
    }
}
