/*
 * Lists download tasks for the shop list and query DTO that the view supplies, and runs batch
 * operations on selected tasks. Each window-event method makes one call to DownloadTaskListService
 * (two for a refresh) and passes the result straight back to IDownloadTaskListView. Batch work
 * enters through the override ExcFactInProgessBar, which picks one private method by a string
 * code. Each of those filters or maps its input, sets MaxProgress, then calls the service once per
 * task, updating CurOpereateInfo and CurProgress as it goes. A failing task is logged and its ID
 * collected rather than stopping the batch, and a summary exception is returned when any task
 * failed.
 */
using System;
using System.Collections.Generic;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientService;
using OperateUtil;
using System.Data;
using System.Collections;
using NetShopEngine;
using CommonUtil;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 下载任务列表的PM类
    /// </summary>
    public class DownloadTaskListPresenter : BasePresenter
    {
        /// <summary>
        /// Every result in this class goes back to this view; the service is built in the
        /// constructor and does all data access here.
        /// </summary>
        IDownloadTaskListView view = null;
        DownloadTaskListService service = null;

        public DownloadTaskListPresenter(IDownloadTaskListView view)
        {
            this.view = view;
            service = new DownloadTaskListService();
        }

        #region 窗口事件
        /// <summary>
        /// Fetches the shop table and hands it to the view when the window loads.
        /// </summary>
        public void OnLoad()
        {
            DataTable shopTable = service.GetShopList();
            view.AfterOnLoad(shopTable);
        }

        public void OnBindingGrid(DownloadTaskListDTO downloadTaskListDTO)
        {
            // The query DTO is passed through unchanged; the filtering it describes is applied by
            // the service.
            DataTable taskDataTable = service.GetDownloadTaskByDownloadTaskListDTO(downloadTaskListDTO);
            view.AfterBindingGrid(taskDataTable);
        }

        public void OnClearAllTasks()
        {
            service.ClearAllTasks();
            view.AfterClearAllTasks();
        }

        /// <summary>
        /// Runs the same query as OnBindingGrid and also fetches the most recent download message,
        /// so the view can update the grid and the message together.
        /// </summary>
        public void OnRefreshGrid(DownloadTaskListDTO downloadTaskListDTO)
        {
            DataTable taskDataTable = service.GetDownloadTaskByDownloadTaskListDTO(downloadTaskListDTO);
            string lastDownloadMsg = service.GetLastDownloadMsg();
            view.AfterRefreshGrid(taskDataTable, lastDownloadMsg);
        }

        /// <summary>
        /// engineIndex selects which engine's message the service returns; the value is not checked
        /// here.
        /// </summary>
        public void OnShowDownloadMsg(int engineIndex)
        {
            string downloadMsg = service.GetDownloadMsg(engineIndex);
            view.AfterShowDownloadMsg(downloadMsg);
        } 
        #endregion

        #region 重写PM类的工作线程统一调用方法
        /// <summary>
        /// Dispatches on excCode: stop, begin and delete read a Dictionary keyed by task ID with
        /// DownloadStateEnum values from argArr[0], restart reads one with ContentTypeEnum values,
        /// and revert and deleteForever read a List&lt;int&gt;. An unrecognised code leaves
        /// resultList empty and ex null. Matching is exact string equality, so it is
        /// case-sensitive.
        /// </summary>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr,out IList<Object> resultList, out Exception ex)
        {
            ex = null;
            resultList = new List<Object>();
            // Shows the inherited ExcText as the operation text before any per-task message
            // replaces it.
            CurOpereateInfo = ExcText;
            if (excCode == "stop")
            {
                Dictionary<int, DownloadStateEnum> dicTaskIdAndDownloadState = argArr[0] as Dictionary<int, DownloadStateEnum>;
                this.StopTasks(dicTaskIdAndDownloadState, out ex, out resultList);
            }
            else if (excCode == "begin")
            {
                Dictionary<int, DownloadStateEnum> dicTaskIdAndDownloadState = argArr[0] as Dictionary<int, DownloadStateEnum>;
                this.BeginTask(dicTaskIdAndDownloadState, out ex, out resultList);
            }
            else if (excCode == "restart")
            {
                // Restart carries each task's ContentTypeEnum instead of its state, since the
                // service's RestartTask takes the content type along with the ID.
                Dictionary<int, ContentTypeEnum> dicTaskIdAndContentType = argArr[0] as Dictionary<int, ContentTypeEnum>;
                this.RestartTask(dicTaskIdAndContentType, out ex, out resultList);
            }
            else if (excCode == "delete")
            {
                Dictionary<int, DownloadStateEnum> dicTaskIdAndDownloadState = argArr[0] as Dictionary<int, DownloadStateEnum>;
                this.DeleteTask(dicTaskIdAndDownloadState, out ex, out resultList);
            }
            else if (excCode == "revert")
            {
                // Revert and deleteForever take plain ID lists, so no state filtering is possible
                // for them.
                List<int> lstTaskIds = argArr[0] as List<int>;
                this.RevertTask(lstTaskIds, out ex, out resultList);
            }
            else if (excCode == "deleteForever")
            {
                List<int> lstTaskIds = argArr[0] as List<int>;
                this.DeleteForever(lstTaskIds, out ex, out resultList);
            }
        }
        #endregion

        #region 多线程异步下载任务
        /// <summary>
        /// 开始任务
        /// </summary>
        /// <param name="dicTaskIdAndDownloadState">任务ID和下载状态</param>
        private void BeginTask(Dictionary<int, DownloadStateEnum> dicTaskIdAndDownloadState, out Exception ex,out IList<object> resultList)
        {
            // Both out values are assigned first so they are set on every return path; resultList
            // ends up holding the IDs of tasks whose service call threw.
            ex = null;
            resultList = new List<object>();
            //是否需要开始
            List<int> lstShouldBegin = new List<int>();
            DownloadStateEnum downState;
            foreach (int taskId in dicTaskIdAndDownloadState.Keys)
            {
                downState = dicTaskIdAndDownloadState[taskId];
                // Only Fail, FactFail and Stop tasks are begun; tasks in any other state are
                // skipped silently and count neither as progress nor as failure. Example: {1:
                // Fail, 2: Loading, 3: Stop} gives lstShouldBegin [1, 3].
                if (downState == DownloadStateEnum.Fail
                    || downState == DownloadStateEnum.FactFail
                    || downState == DownloadStateEnum.Stop)
                {
                    //失败、处理失败和停止三种状态需要开始
                    lstShouldBegin.Add(taskId);
                }
            }

            // With nothing to begin, MaxProgress and CurProgress are left untouched and ex stays
            // null.
            if (lstShouldBegin.Count > 0)
            {
                int index=0;
                int maxIndex = lstShouldBegin.Count;
                // MaxProgress counts only the filtered tasks, and CurProgress rises once per task
                // whether or not it failed, so the two meet at the end; in the example MaxProgress
                // is 2.
                MaxProgress = maxIndex;
                string maxInfo = "共有" + maxIndex + "个任务需要开始," + Environment.NewLine;
                foreach (int taskId in lstShouldBegin)
                {
                    index++;
                    // The text is rebuilt on each pass from the fixed total plus the 1-based
                    // position, e.g. total 2 and task 1, then total 2 and task 2.
                    CurOpereateInfo = maxInfo + "正在开始第" + index + "个任务";
                    try
                    {
                        service.BeginTask(taskId);
                    }
                    catch (Exception e)
                    {
                        // A failure is logged and remembered so the remaining tasks still run; the
                        // exception is not rethrown.
                        ExceptionLog.WriteLog(e);
                        resultList.Add(taskId);
                    }
                    CurProgress += 1;
                }
            }
            // ex only states the failure count; callers learn which tasks failed from resultList.
            // If task 3 threw in the example, resultList is [3] and the message reports one
            // failure.
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个任务未开始成功");
            }
        }

        /// <summary>
        /// 终止任务
        /// </summary>
        /// <param name="dicTaskIdAndDownloadState">任务ID和下载状态</param>
        private void StopTasks(Dictionary<int, DownloadStateEnum> dicTaskIdAndDownloadState, out Exception ex, out IList<object> resultList)
        {
            // Follows the same batch pattern as BeginTask, but the filter selects tasks that are
            // still active.
            ex = null;
            resultList = new List<object>();
            List<int> lstShouldStop = new List<int>();
            DownloadStateEnum downState;
            foreach (int taskId in dicTaskIdAndDownloadState.Keys)//遍历设置需要终止的任务
            {
                downState = dicTaskIdAndDownloadState[taskId];
                // Only Loading, WaitFacting and Waitting tasks are stopped; tasks already stopped,
                // failed or in any other state are skipped.
                if (downState == DownloadStateEnum.Loading
                    || downState == DownloadStateEnum.WaitFacting
                    || downState == DownloadStateEnum.Waitting)
                {
                    lstShouldStop.Add(taskId);
                }
            }
            if (lstShouldStop.Count > 0)
            {
                int index = 0;
                int maxIndex = lstShouldStop.Count;
                MaxProgress = maxIndex;
                string maxInfo = "共有" + maxIndex + "个任务需要停止," + Environment.NewLine;
                foreach (int taskId in lstShouldStop)
                {
                    index++;
                    CurOpereateInfo = maxInfo + "正在停止第" + index + "个任务";
                    try
                    {
                        service.StopTask(taskId);
                    }
                    catch (Exception e)
                    {
                        ExceptionLog.WriteLog(e);
                        resultList.Add(taskId);
                    }
                    CurProgress += 1;
                }
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个任务未停止成功");
            }
        }

        /// <summary>
        /// 重新开始
        /// </summary>
        /// <param name="dicTaskIdAndContentType">任务ID和内容类型</param>
        private void RestartTask(Dictionary<int, ContentTypeEnum> dicTaskIdAndContentType, out Exception ex, out IList<object> resultList)
        {
            // Unlike begin and stop, every task in the dictionary is restarted whatever its state,
            // and each ID is sent with its content type.
            ex = null;
            resultList = new List<object>();
            if (dicTaskIdAndContentType.Count > 0)
            {
                int index = 0;
                int maxIndex = dicTaskIdAndContentType.Count;
                MaxProgress = maxIndex;
                string maxInfo = "共有" + maxIndex + "个任务需要重新开始," + Environment.NewLine;
                foreach (KeyValuePair<int, ContentTypeEnum> kvp in dicTaskIdAndContentType)
                {
                    index++;
                    CurOpereateInfo = maxInfo + "正在重新开始第" + index + "个任务";
                    try
                    {
                        service.RestartTask(kvp.Key, kvp.Value);
                    }
                    catch (Exception e)
                    {
                        ExceptionLog.WriteLog(e);
                        resultList.Add(kvp.Key);
                    }
                    CurProgress += 1;
                }
            }
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个任务未重新开始成功");
            }
        }

        /// <summary>
        /// 删除任务
        /// </summary>
        /// <param name="dicTaskIdAndDownloadState">任务ID和下载状态</param>
        private void DeleteTask(Dictionary<int, DownloadStateEnum> dicTaskIdAndDownloadState, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            // Maps each task ID to the state handed to the service's DeleteTask, as an int. The
            // keys come from the input dictionary, so Add never meets a duplicate.
            Dictionary<int, int> dicShouldDel = new Dictionary<int, int>();
            DownloadStateEnum downState;
            foreach (int taskId in dicTaskIdAndDownloadState.Keys)//遍历设置需要删除的任务
            {
                downState = dicTaskIdAndDownloadState[taskId];
                // A task that is loading or waiting is recorded as Stop rather than its live
                // state, and every other task keeps its current state. Example: {7: Loading, 9:
                // Fail} becomes {7: int of Stop, 9: int of Fail}.
                if (downState == DownloadStateEnum.Loading
                    || downState == DownloadStateEnum.WaitFacting
                    || downState == DownloadStateEnum.Waitting)//表示正在下载
                {
                    dicShouldDel.Add(taskId, DataConvert.ToInt(DownloadStateEnum.Stop));
                }
                else
                {
                    dicShouldDel.Add(taskId, DataConvert.ToInt(downState));
                }
            }

            // Every input task gets an entry, so maxIndex equals the input count.
            if (dicShouldDel.Count > 0)
            {
                int index = 0;
                int maxIndex = dicShouldDel.Count;
                MaxProgress = maxIndex;
                string maxInfo = "共有" + maxIndex + "个任务需要删除," + Environment.NewLine;
                foreach (KeyValuePair<int, int> kvp in dicShouldDel)
                {
                    index++;
                    CurOpereateInfo = maxInfo + "正在删除第" + index + "个任务";
                    try
                    {
                        service.DeleteTask(kvp.Key, kvp.Value);
                    }
                    catch (Exception e)
                    {
                        ExceptionLog.WriteLog(e);
                        resultList.Add(kvp.Key);
                    }
                    CurProgress += 1;
                }
            }

            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个任务未删除成功");
            }
        }

        /// <summary>
        /// 还原任务
        /// </summary>
        private void RevertTask(List<int> lstTaskIds, out Exception ex, out IList<object> resultList)
        {    
            // Reverts every given ID with no state check, using the same progress and failure
            // handling as the other batch methods.
            ex = null;
            resultList = new List<object>();
            if (lstTaskIds.Count > 0)
            {
                int index = 0;
                int maxIndex = lstTaskIds.Count;
                MaxProgress = maxIndex;
                string maxInfo = "共有" + maxIndex + "个任务需要还原," + Environment.NewLine;
                foreach (int taskId in lstTaskIds)
                {
                    index++;
                    CurOpereateInfo = maxInfo + "正在还原第" + index + "个任务";
                    try
                    {
                        service.RevertTask(taskId);
                    }
                    catch (Exception e)
                    {
                        ExceptionLog.WriteLog(e);
                        resultList.Add(taskId);
                    }
                    CurProgress += 1;
                }
            }

            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个任务未还原成功");
            }
        }

        /// <summary>
        /// 彻底删除
        /// </summary>
        private void DeleteForever(List<int> lstTaskIds, out Exception ex, out IList<object> resultList)
        {
            // Permanently deletes each given ID through DeleteTaskForever, with the same progress
            // and failure handling as RevertTask.
            ex = null;
            resultList = new List<object>();
            if (lstTaskIds.Count > 0)
            {
                int index = 0;
                int maxIndex = lstTaskIds.Count;
                MaxProgress = maxIndex;
                // Uses the same progress text as DeleteTask, so the message does not distinguish a
                // permanent delete from a normal one.
                string maxInfo = "共有" + maxIndex + "个任务需要删除," + Environment.NewLine;
                foreach (int taskId in lstTaskIds)
                {
                    index++;
                    CurOpereateInfo = maxInfo + "正在删除第" + index + "个任务";
                    try
                    {
                        service.DeleteTaskForever(taskId);
                    }
                    catch (Exception e)
                    {
                        ExceptionLog.WriteLog(e);
                        resultList.Add(taskId);
                    }
                    CurProgress += 1;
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
