using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The details of an upload task that gathers many records (sys_uploadTaskDetailList, del=1
    /// once deleted), and their states. A detail set back to be sent sets its finished task back
    /// to waiting to be started.
    /// </summary>
    public class UploadDetailService : BaseService
    {
        private const string Columns = "select d.id, d.uploadTaskId, d.shopId, d.contentType, d.targetId, d.dataName, d.dataOperateCode, d.operateId,"
            + " d.uploadState, d.uploadFailMsg, d.modifyTime, ";

        private static string From(UploadDetailDTO dto, List<object> args)
        {
            args.Add(DataConvert.ToInt(dto.CurrentUploadTaskId));
            return string.Format(UploadTaskListService.StateName, "d") + " from sys_uploadTaskDetailList d where d.uploadTaskId={0}";
        }

        public DataTable GetUploadDetailByUploadDetailDTO(UploadDetailDTO dto)
        {
            List<object> args = new List<object>();
            return DbUtil.FindDtBySql(Columns + From(dto, args) + " and d.del=0 order by d.id", args.ToArray());
        }

        /// <summary>
        /// The details of the ids ("1,2"; all of the task when empty), of the shop when given.
        /// </summary>
        public DataTable GetUploadDetail(UploadDetailDTO dto, string ids, string shopId)
        {
            List<object> args = new List<object>();
            string sql = Columns + From(dto, args) + " and d.del=0" + ShopWhere(shopId, args);
            if (!string.IsNullOrEmpty(ids))
            {
                sql += " and d.id in (" + UploadTaskService.InMarks(ids.Split(',').Select(DataConvert.ToInt), args) + ")";
            }
            return DbUtil.FindDtBySql(sql + " order by d.id", args.ToArray());
        }

        private static string ShopWhere(string shopId, List<object> args)
        {
            if (string.IsNullOrEmpty(shopId))
            {
                return "";
            }
            args.Add(DataConvert.ToInt(shopId));
            return " and d.shopId={" + (args.Count - 1) + "}";
        }

        /// <summary>
        /// The details changed since they were last read.
        /// </summary>
        public DataTable GetUploadStateChangeDetail(UploadDetailDTO dto, string shopId)
        {
            List<object> args = new List<object>();
            string sql = Columns + From(dto, args) + " and d.del=0" + ShopWhere(shopId, args) + " and d.modifyTime>{" + args.Count + "} order by d.id";
            args.Add(dto.RefreshTime);
            return DbUtil.FindDtBySql(sql, args.ToArray());
        }

        /// <summary>
        /// The details deleted since they were last read.
        /// </summary>
        public DataTable GetUploadStateChangeDetailNeddDel(UploadDetailDTO dto, string shopId)
        {
            List<object> args = new List<object>();
            string sql = Columns + From(dto, args) + " and d.del=1" + ShopWhere(shopId, args) + " and d.modifyTime>{" + args.Count + "} order by d.id";
            args.Add(dto.RefreshTime);
            return DbUtil.FindDtBySql(sql, args.ToArray());
        }

        public void SaveUploadState(UploadDetailDTO dto, int detailId, int uploadState)
        {
            SetState(detailId, uploadState, false);
        }

        /// <summary>
        /// Sends the detail again: it waits to be started, without the message of a failure.
        /// </summary>
        public void RestartUpload(UploadDetailDTO dto, int detailId)
        {
            SetState(detailId, (int)UploadStateEnum.未开始, true);
        }

        private static void SetState(int detailId, int uploadState, bool clearFailMsg)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                Entity detail = new Entity("sys_uploadTaskDetailList", helper).FindByKey(detailId);
                detail["uploadState"] = uploadState;
                if (clearFailMsg)
                {
                    detail["uploadFailMsg"] = null;
                }
                detail["modifyTime"] = DateTime.Now;
                detail.UpdateByKey();
                if (uploadState == (int)UploadStateEnum.未开始)
                {
                    helper.ExecuteNonQuery("update sys_uploadTaskDetail set uploadState={0}, modifyTime={1} where id={2} and uploadState in ({3},{4})",
                        (int)UploadStateEnum.WaitUpload, DateTime.Now, detail.GetInt("uploadTaskId"), (int)UploadStateEnum.Success, (int)UploadStateEnum.Failed);
                }
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }

        public void DeleteUpload(UploadDetailDTO dto, int detailId)
        {
            DbUtil.ExecuteSql("update sys_uploadTaskDetailList set del=1, modifyTime={0} where id={1}", DateTime.Now, detailId);
        }

        /// <summary>
        /// Whether the task still has details.
        /// </summary>
        public bool SelectData(string uploadTaskId)
        {
            return DbUtil.GetIntBySql("select count(*) from sys_uploadTaskDetailList where del=0 and uploadTaskId={0}", DataConvert.ToInt(uploadTaskId)) > 0;
        }

        /// <summary>
        /// How many details of the task are in each state (state, count).
        /// </summary>
        public Dictionary<int, int> GetCountByUploadDetailDTO(UploadDetailDTO dto)
        {
            Dictionary<int, int> counts = new Dictionary<int, int>();
            DataTable dt = DbUtil.FindDtBySql("select uploadState, count(*) as n from sys_uploadTaskDetailList where del=0 and uploadTaskId={0} group by uploadState",
                DataConvert.ToInt(dto.CurrentUploadTaskId));
            foreach (DataRow row in dt.Rows)
            {
                counts[DataConvert.ToInt(row["uploadState"])] = DataConvert.ToInt(row["n"]);
            }
            return counts;
        }
    }
}
