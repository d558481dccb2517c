/*
 * Drives the download task list screen. Grid binding, refresh and message queries pass straight to
 * DownloadTaskListService, while bulk task actions run through the base controller's progress-bar
 * hook. ExcFactInProgessBar picks an action by the excCode string and casts argArr[0] to the
 * dictionary or id list that action needs. Each action walks its tasks one at a time, updating
 * CurOpereateInfo and CurProgress. When a task throws, the action logs the exception and records
 * that task's id in resultList instead of aborting, and a non-empty resultList becomes a summary
 * exception in ex, so callers get both the failure count and the failing ids.
 */
using System;
using System.Collections.Generic;
using NetShop.Client.Service;
using System.Data;
using NetShopEngine;
using CommonUtil;
using System.Collections;
using NetShop.Client.DTO;
using NetShop.OperateUtil;

namespace NetShop.Client.Controller
{
    public class DownloadTaskListController : BaseController
    {
        private DownloadTaskListService service;
        public DownloadTaskListController()
        {
            service = new DownloadTaskListService();
        }
        /// <summary>
        /// Returns the service's task table for the DTO's filters unchanged, for grid binding.
        /// </summary>
        public DataTable OnBindingGrid(DownloadTaskListDTO downloadTaskListDTO)
        {
            DataTable dtDownloadTask = service.GetDownloadTaskByDownloadTaskListDTO(downloadTaskListDTO);
            return dtDownloadTask;
        }
        /// <summary>
        /// Calls the service directly with no progress reporting or exception capture, so any
        /// exception reaches the caller.
        /// </summary>
        public void OnClearAllTasks()
        {
            service.ClearAllTasks();
        }
        /// <summary>
        /// Gathers four results in one call: the task table filtered by the DTO and the ids string,
        /// two state tables built from the same DTO (changed states and states needing removal),
        /// and the latest download message. Each output comes straight from the service.
        /// </summary>
        public void OnRefreshGrid(DownloadTaskListDTO downloadTaskListDTO, out DataTable dtDownloadTask, out string downloadMsg, string ids, out DataTable dtStateChange, out DataTable dtStateChangeDel)
        {
            dtDownloadTask = service.GetDownloadTaskByDownloadTaskListDTO(downloadTaskListDTO, ids);
            dtStateChange = service.GetDownloadTaskStateUpdateDTO(downloadTaskListDTO);
            dtStateChangeDel = service.GetDownloadTaskStateUpdateNeedDel(downloadTaskListDTO);
            downloadMsg = service.GetLastDownloadMsg();
        }
        public string OnShowDownloadMsg()
        {
            string downloadMsg = service.GetDownloadMsg();
            return downloadMsg;
        }
        /// <summary>
        /// An excCode matching no branch leaves ex null and resultList empty. "stop", "begin" and
        /// "delete" expect Dictionary&lt;int, DownloadStateEnum&gt;, "restart" expects
        /// Dictionary&lt;int, ContentTypeEnum&gt;, and "revert" and "deleteForever" expect
        /// List&lt;int&gt;.
        /// </summary>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            ex = null;
            resultList = new List<object>();
            this.CurOpereateInfo = this.ExcText;
            if (excCode == "stop")
            {
                Dictionary<int, DownloadStateEnum> dicTaskIdAndDownloadState =argArr[0] as Dictionary<int, DownloadStateEnum>;
                this.StopTasks(dicTaskIdAndDownloadState, out ex, out resultList);
            }
            else if (excCode == "begin")
            {
                Dictionary<int, DownloadStateEnum> dicTaskIdAndDownloadState = argArr[0] as Dictionary<int, DownloadStateEnum>;
                this.BeginTask(dicTaskIdAndDownloadState, out ex, out resultList);
            }
            else if (excCode == "restart")
            {
                Dictionary<int, ContentTypeEnum> dicTaskIdAndContentType = argArr[0] as Dictionary<int, ContentTypeEnum>;
                this.RestartTask(dicTaskIdAndContentType, out ex, out resultList);
            }
            else if (excCode == "delete")
            {
                Dictionary<int, DownloadStateEnum> dicTaskIdAndDownloadState = argArr[0] as Dictionary<int, DownloadStateEnum>;
                this.DeleteTask(dicTaskIdAndDownloadState,out ex, out resultList);
            }
            else if (excCode == "revert")
            {
                List<int> lstTaskIds = argArr[0] as List<int>;
                this.RevertTask(lstTaskIds, out ex, out resultList);
            }
            else if (excCode == "deleteForever")
            {
                List<int> lstTaskIds = argArr[0] as List<int>;
                this.DeleteForever(lstTaskIds, out ex, out resultList);
            }
        }
        #region 任务开始、停止、删除、重发、还原、永久删除
        /// <summary>
        /// Only tasks whose passed-in state is STOPING, STOPED or SERVER_PAUSE are started, and the
        /// rest are skipped without appearing in resultList. Example: {1: RUNING, 2: STOPED, 3:
        /// SERVER_PAUSE} starts tasks 2 and 3 with MaxProgress 2. If task 3 throws, resultList is
        /// [3] and ex reports 1 failure.
        /// </summary>
        private void BeginTask(Dictionary<int, DownloadStateEnum> dicTaskIdAndDownloadState, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            List<int> lstTaskId = new List<int>();
            foreach (int taskId in dicTaskIdAndDownloadState.Keys)
            {
                DownloadStateEnum downloadStateEnum = dicTaskIdAndDownloadState[taskId];
                if (downloadStateEnum == DownloadStateEnum.STOPING || downloadStateEnum == DownloadStateEnum.STOPED || downloadStateEnum == DownloadStateEnum.SERVER_PAUSE)
                {
                    lstTaskId.Add(taskId);
                }
            }
            // When no task qualifies, the progress fields are left untouched and the method
            // returns with no error.
            if (lstTaskId.Count > 0)
            {
                int index = 0;
                int count = lstTaskId.Count;
                this.MaxProgress = count;
                string info = "共有" + count + "个任务需要开始," + Environment.NewLine;
                foreach (int taskId in lstTaskId)
                {
                    index++;
                    this.CurOpereateInfo = info + "正在开始第" + index + "个任务";
                    try
                    {
                        service.BeginTask(taskId);
                    }
                    catch (Exception exTemp)
                    {
                        ExceptionLog.WriteLog(exTemp);
                        resultList.Add(taskId);
                    }
                    // Incremented even after a failure, so the bar still reaches MaxProgress.
                    this.CurProgress += 1;
                }
            }
            // Only service-call failures are counted here; skipped tasks never produce ex.
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个任务未开始成功");
            }
        }
        /// <summary>
        /// Uses the opposite filter from BeginTask: only RUNING, WAIT or INIT tasks are stopped.
        /// Tasks that are already stopped or paused are ignored and not reported.
        /// </summary>
        private void StopTasks(Dictionary<int, DownloadStateEnum> dicTaskIdAndDownloadState, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            List<int> lstTaskId = new List<int>();
            foreach (int taskId in dicTaskIdAndDownloadState.Keys)
            {
                DownloadStateEnum downloadStateEnum = dicTaskIdAndDownloadState[taskId];
                if (downloadStateEnum == DownloadStateEnum.RUNING || downloadStateEnum == DownloadStateEnum.WAIT || downloadStateEnum == DownloadStateEnum.INIT)
                {
                    lstTaskId.Add(taskId);
                }
            }
            #region 任务状态停止
            if (lstTaskId.Count > 0)
            {
                int index = 0;
                int count = lstTaskId.Count;
                this.MaxProgress = count;
                string info = "共有" + count + "个任务需要停止," + Environment.NewLine;
                foreach (int taskId in lstTaskId)//再执行停止操作
                {
                    index++;
                    this.CurOpereateInfo = info + "正在停止第" + index + "个任务";
                    try
                    {
                        service.StopTask(taskId);
                    }
                    catch (Exception exTemp)
                    {
                        ExceptionLog.WriteLog(exTemp);
                        resultList.Add(taskId);
                    }
                    this.CurProgress += 1;
                }
            }
            #endregion
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个任务未停止成功");
            }
        }
        /// <summary>
        /// Every entry is restarted whatever its state, and each task's content type is passed with
        /// its id. An empty dictionary gives no progress update and no error.
        /// </summary>
        private void RestartTask(Dictionary<int, ContentTypeEnum> dicTaskIdAndContentType, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            if (dicTaskIdAndContentType.Count > 0)
            {
                int index = 0;
                int count = dicTaskIdAndContentType.Count;
                this.MaxProgress = count;
                string info = "共有" + count + "个任务需要重新开始," + Environment.NewLine;
                foreach (KeyValuePair<int, ContentTypeEnum> kvpTaskKeyAndContentType in dicTaskIdAndContentType)
                {
                    index++;
                    this.CurOpereateInfo = info + "正在重新开始第" + index + "个任务";
                    try
                    {
                        service.RestartTask(kvpTaskKeyAndContentType.Key, kvpTaskKeyAndContentType.Value);
                    }
                    catch (Exception exTemp)
                    {
                        ExceptionLog.WriteLog(exTemp);
                        resultList.Add(kvpTaskKeyAndContentType.Key);
                    }
                    this.CurProgress += 1;
                }
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个任务未重新开始成功");
            }
        }
        /// <summary>
        /// Deletion keeps every task but rewrites the state sent to the service: RUNING, WAIT and
        /// INIT become SERVER_PAUSE, and other states pass unchanged, both converted to int through
        /// DataConvert.ToInt. Example: {4: WAIT, 5: STOPED} calls DeleteTask(4, SERVER_PAUSE as
        /// int) and DeleteTask(5, STOPED as int).
        /// </summary>
        private void DeleteTask(Dictionary<int, DownloadStateEnum> dicTaskIdAndDownloadState, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            Dictionary<int, int> dicTaskIdAndDownloadStateText = new Dictionary<int, int>();
            foreach (int taskId in dicTaskIdAndDownloadState.Keys)
            {
                DownloadStateEnum downloadStateEnum = dicTaskIdAndDownloadState[taskId];
                if (downloadStateEnum == DownloadStateEnum.RUNING || downloadStateEnum == DownloadStateEnum.WAIT || downloadStateEnum == DownloadStateEnum.INIT)
                {
                    dicTaskIdAndDownloadStateText.Add(taskId, DataConvert.ToInt(DownloadStateEnum.SERVER_PAUSE));
                }
                else
                {
                    dicTaskIdAndDownloadStateText.Add(taskId, DataConvert.ToInt(downloadStateEnum));
                }
            }
            // This count always equals the input count because no task is filtered out. The check
            // only skips work for an empty input.
            if (dicTaskIdAndDownloadStateText.Count > 0)
            {
                int index = 0;
                int count = dicTaskIdAndDownloadStateText.Count;
                this.MaxProgress = count;
                string info = "共有" + count + "个任务需要删除," + Environment.NewLine;
                foreach (KeyValuePair<int, int> kvpTaskKeyAndContentType in dicTaskIdAndDownloadStateText)
                {
                    index++;
                    this.CurOpereateInfo = info + "正在删除第" + index + "个任务";
                    try
                    {
                        service.DeleteTask(kvpTaskKeyAndContentType.Key, kvpTaskKeyAndContentType.Value);
                    }
                    catch (Exception exTemp)
                    {
                        ExceptionLog.WriteLog(exTemp);
                        // Only the task id is recorded on failure, not the state value that was
                        // sent.
                        resultList.Add(kvpTaskKeyAndContentType.Key);
                    }
                    this.CurProgress += 1;
                }
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个任务未删除成功");
            }
        }
        /// <summary>
        /// Restores each listed task by id through the service. A duplicated id is processed, and
        /// counted, once for each time it appears.
        /// </summary>
        private void RevertTask(List<int> lstTaskIds, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            if (lstTaskIds.Count > 0)
            {
                int index = 0;
                int count = lstTaskIds.Count;
                this.MaxProgress = count;
                string info = "共有" + count + "个任务需要还原," + Environment.NewLine;
                foreach (int taskId in lstTaskIds)
                {
                    index++;
                    this.CurOpereateInfo = info + "正在还原第" + index + "个任务";
                    try
                    {
                        service.RevertTask(taskId);
                    }
                    catch (Exception exTemp)
                    {
                        ExceptionLog.WriteLog(exTemp);
                        resultList.Add(taskId);
                    }
                    this.CurProgress += 1;
                }
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个任务未还原成功");
            }
        }
        /// <summary>
        /// Runs the same loop as RevertTask but calls DeleteTaskForever. Its progress and error
        /// texts match DeleteTask's, so the two actions show the same messages on screen.
        /// </summary>
        private void DeleteForever(List<int> lstTaskIds, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            if (lstTaskIds.Count > 0)
            {
                int index = 0;
                int count = lstTaskIds.Count;
                this.MaxProgress = count;
                string info = "共有" + count + "个任务需要删除," + Environment.NewLine;
                foreach (int taskId in lstTaskIds)
                {
                    index++;
                    this.CurOpereateInfo = info + "正在删除第" + index + "个任务";
                    try
                    {
                        service.DeleteTaskForever(taskId);
                    }
                    catch (Exception exTemp)
                    {
                        ExceptionLog.WriteLog(exTemp);
                        resultList.Add(taskId);
                    }
                    this.CurProgress += 1;
                }
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个任务未删除成功");
            }
        }
        #endregion

    }
}
