/*
 * Lists upload tasks for a query DTO from the view, supports paging, and runs batch start, stop
 * and delete operations. Each window-event method calls UploadTaskListService once and hands the
 * result to IUploadTaskListView. Batch work enters through the override ExcFactInProgessBar, which
 * picks a private method by string code. Each of those methods filters its input, sets
 * MaxProgress, and calls the service once per item while updating CurOpereateInfo and CurProgress.
 * Failures are logged and collected instead of ending the batch, and a summary exception reports
 * how many failed.
 */
using System;
using System.Collections.Generic;
using NetShopClientService;
using NetShopClientDTO;
using System.Data;
using NetShopClientIView;
using System.Collections;
using OperateUtil;
using CommonUtil;
using NetShopEngine;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 上传任务列表的PM类
    /// </summary>
    public class UploadTaskListPresenter : BasePresenter
    {
        private IUploadTaskListView view = null;
        private UploadTaskListService service = null;

        public UploadTaskListPresenter(IUploadTaskListView view)
        {
            this.view = view;
            service = new UploadTaskListService();
        }

        #region 窗口事件
        public void OnLoad()
        {
            DataTable shopTable = service.GetShopList();
            view.AfterOnLoad(shopTable);
        }

        /// <summary>
        /// Runs the same query as OnRefreshGrid and OnChangePage; the three differ only in which
        /// view callback receives the table.
        /// </summary>
        public void OnBindingGrid(UploadTaskListDTO uploadTaskListDTO)
        {
            DataTable taskDataTable = service.GetUploadTaskByUploadTaskListDTO(uploadTaskListDTO);
            view.AfterBindingGrid(taskDataTable);
        }

        public void OnRefreshGrid(UploadTaskListDTO uploadTaskListDTO)
        {
            DataTable taskDataTable = service.GetUploadTaskByUploadTaskListDTO(uploadTaskListDTO);
            view.AfterRefreshGrid(taskDataTable);
        }

        /// <summary>
        /// Fetches only the total count of matching tasks for the view's page count; no rows are
        /// loaded.
        /// </summary>
        public void OnChangePageCount(UploadTaskListDTO uploadTaskListDTO)
        {
            Int32 allDataCount = service.GetCountByUploadTaskListDTO(uploadTaskListDTO);//总共的任务数
            view.AfterChangePageCount(allDataCount);
        }

        public void OnChangePage(UploadTaskListDTO uploadTaskListDTO)
        {
            DataTable taskDataTable = service.GetUploadTaskByUploadTaskListDTO(uploadTaskListDTO);
            view.AfterChangePage(taskDataTable);
        } 
        #endregion

        #region 重写PM类的工作线程统一调用方法
        /// <summary>
        /// The stop and begin codes expect a Dictionary&lt;int, UploadStateEnum&gt; in argArr[0],
        /// and delete expects a List&lt;DataRow&gt;. Any other code returns an empty resultList and
        /// a null ex.
        /// </summary>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<Object> resultList, out Exception ex)
        {
            ex = null;
            resultList = new List<Object>();
            // Shows the inherited ExcText as the operation text before any per-task message
            // replaces it.
            CurOpereateInfo = ExcText;
            if (excCode == "stop")
            {
                Dictionary<int, UploadStateEnum> dicTaskIdAndUploadState = argArr[0] as Dictionary<int, UploadStateEnum>;
                this.StopTasks(dicTaskIdAndUploadState, out ex, out resultList);
            }
            else if (excCode == "begin")
            {
                Dictionary<int, UploadStateEnum> dicTaskIdAndUploadState = argArr[0] as Dictionary<int, UploadStateEnum>;
                this.BeginTask(dicTaskIdAndUploadState, out ex, out resultList);
            }
            else if (excCode == "delete")
            {
                // Delete passes whole rows because the service's DeleteTask takes a DataRow rather
                // than an ID.
                List<DataRow> lstTaskRows = argArr[0] as List<DataRow>;
                this.DeleteTask(lstTaskRows, out ex, out resultList);
            }
        }
        #endregion

        #region 多线程异步上传任务
        /// <summary>
        /// 开始任务
        /// </summary>
        /// <param name="dicTaskIdAndUploadState">任务ID和上传状态</param>
        private void BeginTask(Dictionary<int, UploadStateEnum> dicTaskIdAndUploadState, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            //是否需要开始
            List<int> lstShouldBegin = new List<int>();
            UploadStateEnum upState;
            foreach (int taskId in dicTaskIdAndUploadState.Keys)
            {
                upState = dicTaskIdAndUploadState[taskId];
                // Only Stop and Fail tasks are started. Example: {4: Stop, 5: Loading} starts task
                // 4 only, and MaxProgress becomes 1.
                if (upState == UploadStateEnum.Stop
                    || upState == UploadStateEnum.Fail)//停止和失败状态需要开始
                {
                    lstShouldBegin.Add(taskId);
                }
            }

            if (lstShouldBegin.Count > 0)
            {
                int index = 0;
                int maxIndex = lstShouldBegin.Count;
                // CurProgress advances once per filtered task, success or failure, so it ends
                // equal to MaxProgress.
                MaxProgress = maxIndex;
                string maxInfo = "共有" + maxIndex + "个任务需要开始," + Environment.NewLine;
                foreach (int taskId in lstShouldBegin)
                {
                    index++;
                    CurOpereateInfo = maxInfo + "正在开始第" + index + "个任务";
                    try
                    {
                        service.BeginTask( taskId);
                    }
                    catch (Exception e)
                    {
                        // A throwing task is logged and its ID collected, and the loop continues
                        // with the next task.
                        ExceptionLog.WriteLog(e);
                        resultList.Add(taskId);
                    }
                    CurProgress += 1;
                }
            }

            // ex gives only the count; resultList tells the caller which IDs failed.
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个任务未开始成功");
            }
        }

        /// <summary>
        /// 终止任务
        /// </summary>
        /// <param name="dicTaskIdAndUploadState">任务ID和上传状态</param>
        private void StopTasks(Dictionary<int, UploadStateEnum> dicTaskIdAndUploadState, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            List<int> lstShouldStop = new List<int>();
            UploadStateEnum upState;
            foreach (int taskId in dicTaskIdAndUploadState.Keys)
            {
                upState = dicTaskIdAndUploadState[taskId];
                // Only Loading and Waitting tasks are stopped; all others are skipped without
                // counting toward progress.
                if (upState == UploadStateEnum.Loading
                    || upState == UploadStateEnum.Waitting)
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
        /// 删除任务
        /// </summary>
        /// <param name="lstTaskRows">需要删除的任务行</param>
        private void DeleteTask(List<DataRow> lstTaskRows, out Exception ex, out IList<object> resultList)
        {
            // Both out values are set first so every return path assigns them.
            ex = null;
            resultList = new List<object>();
            // Every row is deleted regardless of state; there is no filter step.
            if (lstTaskRows.Count > 0)
            {
                int index = 0;
                int maxIndex = lstTaskRows.Count;
                MaxProgress = maxIndex;
                string maxInfo = "共有" + maxIndex + "个任务需要删除," + Environment.NewLine;
                foreach (DataRow taskRow in lstTaskRows)
                {
                    index++;
                    CurOpereateInfo = maxInfo + "正在删除第" + index + "个任务";
                    try
                    {
                        service.DeleteTask(taskRow);
                    }
                    catch (Exception e)
                    {
                        ExceptionLog.WriteLog(e);
                        // Here resultList collects the failed DataRow objects, not task IDs, so
                        // callers of delete must read rows back.
                        resultList.Add(taskRow);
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

        /// <summary>
        /// engineIndex picks the engine whose upload message is shown, and the value goes to the
        /// service unchecked.
        /// </summary>
        public void OnShowUploadMsg(int engineIndex)
        {
            string uploadMsg = service.GetUploadMsg(engineIndex);
            view.AfterShowUploadMsg(uploadMsg);
        }
    }
}
