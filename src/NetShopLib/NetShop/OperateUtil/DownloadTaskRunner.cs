using System;
using System.Data;
using System.Threading;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using NetShopEngine;

namespace NetShop.OperateUtil
{
    /// <summary>
    /// The download engine: runs the signed-in user's waiting download tasks (new or waiting, not
    /// in the recycle bin) one after another. A task without records yet first lists them from its
    /// platform by its conditions (GatherEngine over a DownloadOperater); then each waiting record
    /// is downloaded into the database (ProductDownload, OrderDownload) and marked done, or failed
    /// with the reason while the rest go on. Before each record the task is read again: a stop, a
    /// delete or a pause from the task list ends the run there. A platform that can't be read
    /// pauses the task (SERVER_PAUSE) with the reason. At a fixed interval it queues the automatic
    /// order downloads that the shop screen sets (自动下载订单).
    /// </summary>
    public static class DownloadTaskRunner
    {
        /// <summary>
        /// How often the background engine looks for waiting tasks.
        /// </summary>
        private const int PollMilliseconds = 2000;

        /// <summary>
        /// How often the background engine queues the automatic order downloads.
        /// </summary>
        private const int AutoDownloadMilliseconds = 5 * 60 * 1000;

        /// <summary>
        /// The platforms' sections of the automatic order download settings, as the shop screen
        /// names them (ShopController.CreateDownloadTaskAfterNewShop).
        /// </summary>
        private static readonly string[] AutoDownloadSections = { "taobao", "paipai", "amazon", "pinju", "qqbuy" };

        private static readonly object startLock = new object();
        private static readonly object runLock = new object();
        private static Thread thread;
        private static string curMsg;

        /// <summary>
        /// What the engine is doing now.
        /// </summary>
        public static string CurMsg
        {
            get { return curMsg ?? "下载引擎空闲"; }
        }

        /// <summary>
        /// Starts the engine in the background, once; it runs the waiting tasks as they come.
        /// </summary>
        public static void Start()
        {
            lock (startLock)
            {
                if (thread != null)
                {
                    return;
                }
                thread = new Thread(() =>
                {
                    DateTime lastAutoDownload = DateTime.MinValue;
                    while (true)
                    {
                        try
                        {
                            if ((DateTime.Now - lastAutoDownload).TotalMilliseconds >= AutoDownloadMilliseconds)
                            {
                                lastAutoDownload = DateTime.Now;
                                QueueAutoOrderDownloads();
                            }
                            RunWaitingTasks();
                        }
                        catch (Exception ex)
                        {
                            ExceptionLog.WriteLog(ex, "下载任务执行失败");
                        }
                        Thread.Sleep(PollMilliseconds);
                    }
                }) { IsBackground = true };
                thread.Start();
            }
        }

        /// <summary>
        /// Runs the waiting tasks, the oldest first, until none is left.
        /// </summary>
        public static void RunWaitingTasks()
        {
            lock (runLock)
            {
                try
                {
                    Entity task;
                    while ((task = NextTask()) != null)
                    {
                        RunTask(task);
                    }
                }
                finally
                {
                    curMsg = null;
                }
            }
        }

        /// <summary>
        /// Queues an order download task for each shop of the automatic order download settings
        /// (Shops) of a platform whose AutoDownload is on (unset counts as on, as the shop screen
        /// reads it), unless one is waiting or running.
        /// </summary>
        public static void QueueAutoOrderDownloads()
        {
            foreach (string section in AutoDownloadSections)
            {
                if (!DataConvert.ToBoolean(UserConfig.GetUserConfig(section, "AutoDownloadOrder", "AutoDownload", "true")))
                {
                    continue;
                }
                foreach (string shop in UserConfig.GetUserConfig(section, "AutoDownloadOrder", "Shops", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int shopId = DataConvert.ToInt(shop);
                    if (new Entity("sys_downloadTask").CountByWhere("isDelete=0 and shopId={0} and contentType={1} and state in ({2},{3},{4})",
                        shopId, (int)ContentTypeEnum.OrderInfo, (int)DownloadStateEnum.INIT, (int)DownloadStateEnum.WAIT, (int)DownloadStateEnum.RUNING) == 0)
                    {
                        new OrderListService().newDownload(new[] { new DownloadTaskDTO { ShopId = shopId, ContentType = (int)ContentTypeEnum.OrderInfo } });
                    }
                }
            }
        }

        private static Entity NextTask()
        {
            return new Entity("sys_downloadTask").GetFirstByWhere("isDelete=0 and state in ({0},{1}) and shopId in (select id from sys_shop where isDelete=0 and sszgUserName={2}) order by id limit 1",
                (int)DownloadStateEnum.INIT, (int)DownloadStateEnum.WAIT, LoginOnLine.CurLoginUser.UserName);
        }

        private static void RunTask(Entity task)
        {
            int taskId = task.GetInt("id");
            if (DbUtil.ExecuteSql("update sys_downloadTask set state={0}, modifyTime={1} where id={2} and state in ({3},{4})",
                (int)DownloadStateEnum.RUNING, DateTime.Now, taskId, (int)DownloadStateEnum.INIT, (int)DownloadStateEnum.WAIT) == 0)
            {
                return;
            }
            Entity shop = new Entity("sys_shop").FindByKey(task.GetInt("shopId"));
            ContentTypeEnum contentType = (ContentTypeEnum)task.GetInt("contentType");
            string title = shop.GetString("name") + (contentType == ContentTypeEnum.OrderInfo ? "的订单" : contentType == ContentTypeEnum.Complain ? "的投诉" : "的商品");
            curMsg = "正在读取" + title;
            try
            {
                if (!task.GetBoolean("isSpecific") && new Entity("sys_downloadTaskDetail").CountByWhere("taskId={0}", taskId) == 0)
                {
                    ListRecords(taskId, shop, contentType);
                }
            }
            catch (Exception ex)
            {
                ExceptionLog.WriteLog(ex, "读取平台数据失败");
                End(taskId, DownloadStateEnum.SERVER_PAUSE, title + "已暂停：读取平台数据失败，" + ex.Message);
                return;
            }

            int index = 0;
            int count = new Entity("sys_downloadTaskDetail").CountByWhere("taskId={0} and state={1}", taskId, (int)DownloadStateEnum.Wait);
            while (true)
            {
                Entity cur = new Entity("sys_downloadTask").FindByKey(taskId);
                if (cur == null || cur.GetInt("isDelete") == 1 || cur.GetInt("state") != (int)DownloadStateEnum.RUNING)
                {
                    if (cur != null && cur.GetInt("state") == (int)DownloadStateEnum.STOPING)
                    {
                        End(taskId, DownloadStateEnum.STOPED, title + "已停止");
                    }
                    return;
                }
                Entity detail = new Entity("sys_downloadTaskDetail").GetFirstByWhere("taskId={0} and state={1} order by id limit 1", taskId, (int)DownloadStateEnum.Wait);
                if (detail == null)
                {
                    break;
                }
                index++;
                curMsg = "正在下载" + title + "：第" + index + "个，共" + Math.Max(index, count) + "个";
                SetDetail(detail.GetInt("id"), DownloadStateEnum.Downloading, 0, null);
                try
                {
                    int dataId = contentType == ContentTypeEnum.OrderInfo
                        ? new OrderDownload().Download(shop, detail.GetString("dataKey"))
                        : contentType == ContentTypeEnum.Complain
                        ? new ComplainDownload().Download(shop, detail.GetString("dataKey"))
                        : new ProductDownload().Download(shop, detail.GetString("dataKey"));
                    SetDetail(detail.GetInt("id"), DownloadStateEnum.AlreadyDownload, dataId, null);
                }
                catch (Exception ex)
                {
                    ExceptionLog.WriteLog(ex, "下载失败 " + detail.GetString("dataKey"));
                    SetDetail(detail.GetInt("id"), DownloadStateEnum.AbortToDownload, 0, ex.Message);
                }
            }
            DataTable counts = DbUtil.FindDtBySql("select sum(case when state={1} then 1 else 0 end), sum(case when state={2} then 1 else 0 end) from sys_downloadTaskDetail where taskId={0}",
                taskId, (int)DownloadStateEnum.AlreadyDownload, (int)DownloadStateEnum.AbortToDownload);
            End(taskId, DownloadStateEnum.FINISH, title + "下载完成：成功" + DataConvert.ToInt(counts.Rows[0][0]) + "个，失败" + DataConvert.ToInt(counts.Rows[0][1]) + "个");
        }

        /// <summary>
        /// Lists the records the task takes from the platform, by its conditions, as waiting records.
        /// </summary>
        private static void ListRecords(int taskId, Entity shop, ContentTypeEnum contentType)
        {
            SysInfoEnum sysInfo = SysInfoGetter.GetSysInfo(shop.GetInt("sysId"));
            GatherEngine engine = new GatherEngine(new DownloadOperater(sysInfo));
            Exception error = null;
            engine.ExcFinish += (sender, e) => error = e.Ex;
            engine.GatherBySys(sysInfo, shop.GetString("sellerId"), contentType, null, Conditions(taskId, contentType), true);
            if (error != null)
            {
                throw error;
            }
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                foreach (DataRow row in engine.GatherData.Tables["list"].Rows)
                {
                    Entity detail = new Entity("sys_downloadTaskDetail", helper);
                    detail["taskId"] = taskId;
                    detail["dataKey"] = row["key"];
                    detail["dataName"] = row["name"];
                    detail["state"] = (int)DownloadStateEnum.Wait;
                    detail["createTime"] = DateTime.Now;
                    detail["modifyTime"] = DateTime.Now;
                    detail.Insert();
                }
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }

        /// <summary>
        /// The task's conditions, coded by the fields of the platform's records they look at.
        /// </summary>
        private static GatherConditionDictionary Conditions(int taskId, ContentTypeEnum contentType)
        {
            GatherConditionDictionary conditions = new GatherConditionDictionary();
            if (contentType == ContentTypeEnum.OrderInfo)
            {
                Entity c = new Entity("sys_downloadOrderCondition").GetFirstByWhere("taskId={0}", taskId);
                if (c != null)
                {
                    conditions.Add(Condition(contentType, "status", "订单状态", c.GetString("orderState")));
                    conditions.Add(Condition(contentType, "complainState", "投诉状态", c.GetString("complainState")));
                    conditions.Add(Condition(contentType, "refundState", "售后状态", c.GetString("refundState")));
                }
            }
            else if (contentType == ContentTypeEnum.Complain)
            {
                Entity c = new Entity("sys_downloadComplainCondition").GetFirstByWhere("taskId={0}", taskId);
                if (c != null)
                {
                    conditions.Add(Condition(contentType, "type", "投诉类型", c.GetString("complainType")));
                    conditions.Add(Condition(contentType, "status", "投诉状态", c.GetString("complainState")));
                }
            }
            else
            {
                Entity c = new Entity("sys_downloadPrdCondition").GetFirstByWhere("taskId={0}", taskId);
                if (c != null)
                {
                    string sortName = c.GetInt("shopSortId") > 0 ? DbUtil.GetStringBySql("select sortName from sys_shopSort where id={0}", c.GetInt("shopSortId")) : null;
                    conditions.Add(Condition(contentType, "shopSortNames", "店铺分类", sortName));
                    conditions.Add(Condition(contentType, "status", "宝贝状态", c.GetString("prdState")));
                    conditions.Add(Condition(contentType, "isRmd", "橱窗推荐", c.GetString("isRmd")));
                }
            }
            return conditions;
        }

        private static GatherCondition Condition(ContentTypeEnum contentType, string code, string name, string value)
        {
            return new GatherCondition(contentType, code, name, 0, 0, null) { ConditionValue = value };
        }

        private static void SetDetail(int detailId, DownloadStateEnum state, int dataId, string msg)
        {
            DbUtil.ExecuteSql("update sys_downloadTaskDetail set state={0}, dataId={1}, msg={2}, modifyTime={3} where id={4}", (int)state, dataId, msg, DateTime.Now, detailId);
        }

        /// <summary>
        /// Ends the run of the task in the state, unless the task list changed its state meanwhile (a
        /// stop asked for at the end still lets it finish), and keeps the message.
        /// </summary>
        private static void End(int taskId, DownloadStateEnum state, string msg)
        {
            DownloadStateEnum from = state == DownloadStateEnum.SERVER_PAUSE ? DownloadStateEnum.RUNING : DownloadStateEnum.STOPING;
            DbUtil.ExecuteSql("update sys_downloadTask set state={0}, msg={1}, modifyTime={2} where id={3} and state in ({4},{5})",
                (int)state, msg, DateTime.Now, taskId, (int)DownloadStateEnum.RUNING, (int)from);
            Entity log = new Entity("sys_downloadMsg");
            log["sszgUserName"] = LoginOnLine.CurLoginUser.UserName;
            log["taskId"] = taskId;
            log["msg"] = msg;
            log["createTime"] = DateTime.Now;
            log.Insert();
        }
    }
}
