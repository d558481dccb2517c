using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The download task list: the user's tasks with their states and how many records each took,
    /// what changed since the list was last read, the engine's messages, and the actions on the
    /// tasks (start, stop, restart, delete into the recycle bin, restore, delete for good). The
    /// download engine (DownloadTaskRunner) acts on the states set here.
    /// </summary>
    public class DownloadTaskListService : BaseService
    {
        private const string TaskColumns = @"select t.id, t.shopId, s.name as shopName, s.sysId, t.contentType, case t.contentType when {4} then {5} when {7} then {8} else {6} end as contentTypeName,
            t.isSpecific, t.state, e.name as stateName,
            (select count(*) from sys_downloadTaskDetail d where d.taskId=t.id) as total,
            (select count(*) from sys_downloadTaskDetail d where d.taskId=t.id and d.state={1}) as done,
            (select count(*) from sys_downloadTaskDetail d where d.taskId=t.id and d.state={2}) as failed,
            t.msg, t.createTime, t.modifyTime
            from sys_downloadTask t inner join sys_shop s on s.id=t.shopId
            left join sys_sysEnum e on e.sysId=0 and e.code={3} and e.value=cast(t.state as text)
            where s.isDelete=0 and s.sszgUserName={0}";

        private static List<object> TaskArgs()
        {
            return new List<object> { UserName, (int)DownloadStateEnum.AlreadyDownload, (int)DownloadStateEnum.AbortToDownload, "xzzt", (int)ContentTypeEnum.OrderInfo, "订单", "商品", (int)ContentTypeEnum.Complain, "投诉" };
        }

        /// <summary>
        /// The condition of the list's shop, content type and bin, over the task t.
        /// </summary>
        private static string ListWhere(DownloadTaskListDTO dto, List<object> args)
        {
            string where = "t.isDelete={" + args.Count + "}";
            args.Add(dto.IsDelete ? 1 : 0);
            if (dto.ShopId > 0)
            {
                where += " and t.shopId={" + args.Count + "}";
                args.Add(dto.ShopId);
            }
            if (dto.ContentType > 0)
            {
                where += " and t.contentType={" + args.Count + "}";
                args.Add(dto.ContentType);
            }
            return where;
        }

        /// <summary>
        /// The tasks of the list, the newest first.
        /// </summary>
        public DataTable GetDownloadTaskByDownloadTaskListDTO(DownloadTaskListDTO downloadTaskListDTO)
        {
            List<object> args = TaskArgs();
            string where = ListWhere(downloadTaskListDTO, args);
            return DbUtil.FindDtBySql(TaskColumns + " and " + where + " order by t.id desc", args.ToArray());
        }

        /// <summary>
        /// The tasks of the ids (joined by commas) as they are now.
        /// </summary>
        public DataTable GetDownloadTaskByDownloadTaskListDTO(DownloadTaskListDTO downloadTaskListDTO, string ids)
        {
            return DbUtil.FindDtBySql(TaskColumns + " and t.id in (" + IdList(ids) + ") order by t.id desc", TaskArgs().ToArray());
        }

        /// <summary>
        /// The tasks of the list that changed (or were made) since it was last read.
        /// </summary>
        public DataTable GetDownloadTaskStateUpdateDTO(DownloadTaskListDTO downloadTaskListDTO)
        {
            List<object> args = TaskArgs();
            string where = ListWhere(downloadTaskListDTO, args);
            args.Add(downloadTaskListDTO.LastRefreshTime);
            return DbUtil.FindDtBySql(TaskColumns + " and " + where + " and t.modifyTime>{" + (args.Count - 1) + "} order by t.id desc", args.ToArray());
        }

        /// <summary>
        /// The ids of the tasks that changed since the list was last read and no longer belong in
        /// it: moved into or out of the recycle bin.
        /// </summary>
        public DataTable GetDownloadTaskStateUpdateNeedDel(DownloadTaskListDTO downloadTaskListDTO)
        {
            List<object> args = TaskArgs();
            string where = ListWhere(downloadTaskListDTO, args);
            args.Add(downloadTaskListDTO.LastRefreshTime);
            return DbUtil.FindDtBySql("select id from (" + TaskColumns + " and not (" + where + ") and t.modifyTime>{" + (args.Count - 1) + "})", args.ToArray());
        }

        /// <summary>
        /// The engine's last message to the user; "" when there is none.
        /// </summary>
        public string GetLastDownloadMsg()
        {
            return DbUtil.GetStringBySql("select msg from sys_downloadMsg where sszgUserName={0} order by id desc limit 1", UserName) ?? "";
        }

        /// <summary>
        /// What the download engine is doing now.
        /// </summary>
        public string GetDownloadMsg()
        {
            return DownloadTaskRunner.CurMsg;
        }

        /// <summary>
        /// A stopped or paused task waits for the engine again and goes on with its waiting records.
        /// </summary>
        public void BeginTask(int taskId)
        {
            Require(DbUtil.ExecuteSql("update sys_downloadTask set state={0}, modifyTime={1} where id={2} and state in ({3},{4},{5})",
                (int)DownloadStateEnum.WAIT, DateTime.Now, taskId, (int)DownloadStateEnum.STOPING, (int)DownloadStateEnum.STOPED, (int)DownloadStateEnum.SERVER_PAUSE));
        }

        /// <summary>
        /// A running task stops after the record in hand (STOPING, then STOPED by the engine); a
        /// new or waiting one stops at once.
        /// </summary>
        public void StopTask(int taskId)
        {
            int n = DbUtil.ExecuteSql("update sys_downloadTask set state={0}, modifyTime={1} where id={2} and state={3}",
                (int)DownloadStateEnum.STOPING, DateTime.Now, taskId, (int)DownloadStateEnum.RUNING);
            if (n == 0)
            {
                n = DbUtil.ExecuteSql("update sys_downloadTask set state={0}, modifyTime={1} where id={2} and state in ({3},{4})",
                    (int)DownloadStateEnum.STOPED, DateTime.Now, taskId, (int)DownloadStateEnum.INIT, (int)DownloadStateEnum.WAIT);
            }
            Require(n);
        }

        /// <summary>
        /// Downloads the task again from the start: a task of conditions lists its records anew,
        /// a task of chosen records takes all of them again. Both kinds of content restart alike.
        /// </summary>
        public void RestartTask(int taskId, ContentTypeEnum contentType)
        {
            Entity task = new Entity("sys_downloadTask").FindByKey(taskId);
            if (task == null)
            {
                Require(0);
            }
            bool isSpecific = task.GetBoolean("isSpecific");
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                if (isSpecific)
                {
                    helper.ExecuteNonQuery("update sys_downloadTaskDetail set state={0}, dataId=0, msg=null, modifyTime={1} where taskId={2}", (int)DownloadStateEnum.Wait, DateTime.Now, taskId);
                }
                else
                {
                    helper.ExecuteNonQuery("delete from sys_downloadTaskDetail where taskId={0}", taskId);
                }
                helper.ExecuteNonQuery("update sys_downloadTask set state={0}, msg=null, modifyTime={1} where id={2}",
                    (int)(isSpecific ? DownloadStateEnum.WAIT : DownloadStateEnum.INIT), DateTime.Now, taskId);
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Moves the task into the recycle bin in the state given.
        /// </summary>
        public void DeleteTask(int taskId, int state)
        {
            Require(DbUtil.ExecuteSql("update sys_downloadTask set isDelete=1, state={0}, modifyTime={1} where id={2}", state, DateTime.Now, taskId));
        }

        /// <summary>
        /// Brings the task back from the recycle bin, in the state it had there.
        /// </summary>
        public void RevertTask(int taskId)
        {
            Require(DbUtil.ExecuteSql("update sys_downloadTask set isDelete=0, modifyTime={0} where id={1}", DateTime.Now, taskId));
        }

        /// <summary>
        /// Removes the task with its conditions and records; what it downloaded stays.
        /// </summary>
        public void DeleteTaskForever(int taskId)
        {
            DeleteTasks("id={0}", taskId);
        }

        /// <summary>
        /// Removes every task of the user, in the list and in the recycle bin.
        /// </summary>
        public void ClearAllTasks()
        {
            DeleteTasks("shopId in (select id from sys_shop where sszgUserName={0})", UserName);
        }

        private static void DeleteTasks(string where, object arg)
        {
            string ids = "select id from sys_downloadTask where " + where;
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                helper.ExecuteNonQuery("delete from sys_downloadTaskDetail where taskId in (" + ids + ")", arg);
                helper.ExecuteNonQuery("delete from sys_downloadPrdCondition where taskId in (" + ids + ")", arg);
                helper.ExecuteNonQuery("delete from sys_downloadOrderCondition where taskId in (" + ids + ")", arg);
                helper.ExecuteNonQuery("delete from sys_downloadTask where " + where, arg);
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }

        /// <summary>
        /// A task the action left untouched: gone, or in another state by now.
        /// </summary>
        private static void Require(int changed)
        {
            if (changed == 0)
            {
                throw new InvalidOperationException("任务不存在或状态已改变");
            }
        }

        private static string IdList(string ids)
        {
            string list = string.Join(",", (ids ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => DataConvert.ToInt(s)));
            return list.Length == 0 ? "0" : list;
        }
    }
}
