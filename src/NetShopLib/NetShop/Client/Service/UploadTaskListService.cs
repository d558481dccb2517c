using System;
using System.Collections.Generic;
using System.Data;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The upload tasks of the signed-in user's shops (sys_uploadTaskDetail, del=1 once deleted):
    /// the list, its pages and changes, starting, stopping and deleting.
    /// </summary>
    public class UploadTaskListService : BaseService
    {
        /// <summary>
        /// The states' names, as the lists show them.
        /// </summary>
        internal const string StateName = "case {0}.uploadState when 1 then '未开始' when 2 then '上传中' when 3 then '上传成功' when 4 then '上传失败'"
            + " when 5 then '已停止' when 6 then '暂停' end as uploadStateName";

        private const string Columns = "select t.id, t.shopId, s.name as shopName, t.contentType, t.dataName, t.operateName, t.dataOperateCode, t.operateId,"
            + " t.uploadEntityId, t.uploadState, t.uploadFailMsg, t.createTime, t.modifyTime, ";

        /// <summary>
        /// The tasks of the list's shop, content and node (where and its arguments).
        /// </summary>
        private static string Where(UploadTaskListDTO dto, List<object> args)
        {
            args.Add(UserName);
            string where = " from sys_uploadTaskDetail t inner join sys_shop s on s.id=t.shopId where s.isDelete=0 and s.sszgUserName={0}";
            if (!string.IsNullOrEmpty(dto.ShopId))
            {
                where += " and t.shopId={" + args.Count + "}";
                args.Add(DataConvert.ToInt(dto.ShopId));
            }
            if (!string.IsNullOrEmpty(dto.ContentType))
            {
                where += " and t.contentType={" + args.Count + "}";
                args.Add(DataConvert.ToInt(dto.ContentType));
            }
            switch (dto.UploadState)
            {
                case NodeUploadStateEnum.未上传:
                    where += " and t.uploadState not in (" + (int)UploadStateEnum.Success + "," + (int)UploadStateEnum.Failed + ")";
                    break;
                case NodeUploadStateEnum.上传成功:
                    where += " and t.uploadState=" + (int)UploadStateEnum.Success;
                    break;
                case NodeUploadStateEnum.上传失败:
                    where += " and t.uploadState=" + (int)UploadStateEnum.Failed;
                    break;
            }
            return where;
        }

        /// <summary>
        /// The page of the list, the newest task first.
        /// </summary>
        public DataTable GetUploadTaskByUploadTaskListDTO(UploadTaskListDTO dto)
        {
            List<object> args = new List<object>();
            string sql = Columns + string.Format(StateName, "t") + Where(dto, args) + " and t.del=0 order by t.id desc limit {" + args.Count + "} offset {" + (args.Count + 1) + "}";
            args.Add(dto.PageSize);
            args.Add((Math.Max(1, dto.PageIndex) - 1) * dto.PageSize);
            return DbUtil.FindDtBySql(sql, args.ToArray());
        }

        public int GetCountByUploadTaskListDTO(UploadTaskListDTO dto)
        {
            List<object> args = new List<object>();
            return DbUtil.GetIntBySql("select count(*)" + Where(dto, args) + " and t.del=0", args.ToArray());
        }

        /// <summary>
        /// The tasks of the list changed since it was last read.
        /// </summary>
        public DataTable GetUploadTaskStateUpdateDTO(UploadTaskListDTO dto)
        {
            List<object> args = new List<object>();
            string sql = Columns + string.Format(StateName, "t") + Where(dto, args) + " and t.del=0 and t.modifyTime>{" + args.Count + "} order by t.id desc";
            args.Add(dto.RefreshTime);
            return DbUtil.FindDtBySql(sql, args.ToArray());
        }

        /// <summary>
        /// The tasks of the list deleted since it was last read.
        /// </summary>
        public DataTable GetUploadTaskStateDelDTO(UploadTaskListDTO dto)
        {
            List<object> args = new List<object>();
            string sql = "select t.id" + Where(dto, args) + " and t.del=1 and t.modifyTime>{" + args.Count + "} order by t.id desc";
            args.Add(dto.RefreshTime);
            return DbUtil.FindDtBySql(sql, args.ToArray());
        }

        /// <summary>
        /// How many of the user's tasks wait, are on their way, succeeded and failed.
        /// </summary>
        public string GetUploadMsg()
        {
            DataTable dt = DbUtil.FindDtBySql("select t.uploadState, count(*) as n from sys_uploadTaskDetail t inner join sys_shop s on s.id=t.shopId"
                + " where t.del=0 and s.isDelete=0 and s.sszgUserName={0} group by t.uploadState", UserName);
            Dictionary<int, int> counts = new Dictionary<int, int>();
            foreach (DataRow row in dt.Rows)
            {
                counts[DataConvert.ToInt(row["uploadState"])] = DataConvert.ToInt(row["n"]);
            }
            Func<UploadStateEnum, int> count = s => counts.ContainsKey((int)s) ? counts[(int)s] : 0;
            return "未开始" + count(UploadStateEnum.未开始) + "个，上传中" + count(UploadStateEnum.UPLOADWAIT) + "个，上传成功" + count(UploadStateEnum.Success)
                + "个，上传失败" + count(UploadStateEnum.Failed) + "个，已停止" + count(UploadStateEnum.用户停止) + "个";
        }

        /// <summary>
        /// Starts the task: it waits for its turn to be sent.
        /// </summary>
        public void BeginTask(int taskId)
        {
            SetState(taskId, UploadStateEnum.UPLOADWAIT);
        }

        public void StopTask(int taskId)
        {
            SetState(taskId, UploadStateEnum.MANUALWPAUSE);
        }

        private static void SetState(int taskId, UploadStateEnum state)
        {
            DbUtil.ExecuteSql("update sys_uploadTaskDetail set uploadState={0}, modifyTime={1} where id={2}", (int)state, DateTime.Now, taskId);
        }

        /// <summary>
        /// Deletes the task of the row; an Amazon shop's task (sysIds: shop id, sysId) with its
        /// details.
        /// </summary>
        public void DeleteTask(DataRow taskRow, Dictionary<int, int> sysIds)
        {
            int taskId = DataConvert.ToInt(taskRow["id"]);
            int shopId = DataConvert.ToInt(taskRow["shopId"]);
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                if (sysIds.ContainsKey(shopId) && sysIds[shopId] == (int)NetShopEngine.SysInfoEnum.AMAZON)
                {
                    helper.ExecuteNonQuery("update sys_uploadTaskDetailList set del=1, modifyTime={0} where uploadTaskId={1}", DateTime.Now, taskId);
                }
                helper.ExecuteNonQuery("update sys_uploadTaskDetail set del=1, modifyTime={0} where id={1}", DateTime.Now, taskId);
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }

        /// <summary>
        /// How many tasks of the shop are not sent yet.
        /// </summary>
        public int GetUploadCount(int shopId)
        {
            return DbUtil.GetIntBySql("select count(*) from sys_uploadTaskDetail where del=0 and shopId={0} and uploadState not in ({1},{2})",
                shopId, (int)UploadStateEnum.Success, (int)UploadStateEnum.Failed);
        }
    }
}
