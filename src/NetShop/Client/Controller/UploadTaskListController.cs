/*
 * Connects an upload-task list screen to UploadTaskListService. The public On... methods fill ref
 * parameters with grid rows, counts and messages from the service. Batch start, stop and delete
 * run through the ExcFactInProgessBar override, which picks an operation by code. Each batch
 * method calls the service once per task, updating MaxProgress, CurProgress and CurOpereateInfo as
 * it goes. It logs and collects each item that fails, then returns one summary exception through
 * an out parameter. All methods share the service instance created in the constructor.
 */
using DataUtil;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using NetShop.OperateUtil;
using NetShopEngine;
using System;
using System.Collections.Generic;
using System.Data;

namespace NetShop.Client.Controller
{
    public class UploadTaskListController : BaseController
    {
        private UploadTaskListService service;
        public UploadTaskListController()
        {
            service = new UploadTaskListService();
        }

        public void OnBindingGrid(UploadTaskListDTO uploadTaskListDTO, ref DataTable dtUploadTask)
        {
            dtUploadTask = service.GetUploadTaskByUploadTaskListDTO(uploadTaskListDTO);
        }
        /// <summary>
        /// Re-runs the grid query with the same filter as OnBindingGrid and also fetches the
        /// state-update table, the state-delete table and the current upload message, so the caller
        /// gets all four outputs from one call.
        /// </summary>
        public void OnRefreshGrid( UploadTaskListDTO uploadTaskListDTO, 
            ref DataTable dtUploadTask,ref string downloadMsg, ref DataTable dtStateChange, ref DataTable dtStateChangeDel)
        {
            dtUploadTask = service.GetUploadTaskByUploadTaskListDTO(uploadTaskListDTO);
             dtStateChange = service.GetUploadTaskStateUpdateDTO(uploadTaskListDTO);
            dtStateChangeDel = service.GetUploadTaskStateDelDTO(uploadTaskListDTO);
            downloadMsg = service.GetUploadMsg();
        }
        public void OnChangePageCount(UploadTaskListDTO uploadTaskListDTO, ref int count)
        {
            count = service.GetCountByUploadTaskListDTO(uploadTaskListDTO);
        }
        public void OnChangePage(UploadTaskListDTO uploadTaskListDTO, ref DataTable dtUploadTask)
        {
            dtUploadTask = service.GetUploadTaskByUploadTaskListDTO(uploadTaskListDTO);
        }

        /// <summary>
        /// "stop" and "begin" expect argArr[0] to be a Dictionary of task id to current
        /// UploadStateEnum, and "delete" expects a List of DataRow. For any other code, resultList
        /// stays empty and ex stays null, so nothing runs and no error is reported.
        /// </summary>
        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            ex = null;
            resultList = new List<object>();

            // The base ExcText is shown first; a batch method overwrites it with per-task text
            // once it has work to do.
            CurOpereateInfo = this.ExcText;

            if (excCode == "stop")
            {
                Dictionary<int, UploadStateEnum> dicTaskIdAndUploadState = argArr[0] as Dictionary<int, UploadStateEnum>;
                StopTasks(dicTaskIdAndUploadState, out ex, out resultList);

            }
            else if (excCode == "begin")
            {
                Dictionary<int, UploadStateEnum> dicTaskIdAndUploadState = argArr[0] as Dictionary<int, UploadStateEnum>;
                BeginTask(dicTaskIdAndUploadState, out ex, out resultList);
            }
            else if (excCode == "delete")
            {
                List<DataRow> lstTaskRows = argArr[0] as List<DataRow>;
                DeleteTask(lstTaskRows, out ex, out resultList);
            }
        }

        private void BeginTask(Dictionary<int, UploadStateEnum> dicTaskIdAndUploadState,
           out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
           //获取需要开始的任务数组
            List<int> lstTaskIds = new List<int>();
            UploadStateEnum uploadState;
            foreach (int taskId in dicTaskIdAndUploadState.Keys)
            {
                    uploadState=dicTaskIdAndUploadState[taskId];
                    // Only tasks in RUNNING_WAIT or MANUALWPAUSE are started, and the rest are
                    // skipped without counting as failures. For example, {1: RUNNING_WAIT, 2:
                    // RUNNING, 3: MANUALWPAUSE} starts tasks 1 and 3 with MaxProgress 2.
                    if ( uploadState== UploadStateEnum.RUNNING_WAIT || uploadState== UploadStateEnum.MANUALWPAUSE)
                    {
                        lstTaskIds.Add(taskId);
                    }
            }

            // If no task qualifies, the progress values are left untouched, resultList stays empty
            // and ex stays null.
            if (lstTaskIds.Count > 0)
            {
                int index = 0;
                int count = lstTaskIds.Count;
                this.MaxProgress = count;
                string info = "共有" + count + "个任务需要开始," + System.Environment.NewLine;
                foreach (int taskId in lstTaskIds)
                {
                    index++;
                    // Set before each service call, so the text names the task being processed,
                    // e.g. the count line followed by "正在开始第2个任务".
                    CurOpereateInfo = info + "正在开始第" + index + "个任务";
                    try
                    {
                        service.BeginTask(taskId);
                    }
                    catch (Exception e)
                    {
                        ExceptionLog.WriteLog(e);
                        // A failing task is logged and its id recorded, and the loop carries on
                        // with the remaining tasks instead of stopping.
                        resultList.Add(taskId);
                    }
                    // Progress advances after both success and failure, so CurProgress climbs by
                    // exactly count during the loop.
                    this.CurProgress += 1;
                }
            }

            // For example, if 5 tasks are selected and 2 throw, resultList holds those 2 ids and
            // the message reports 2. The exception is handed back through ex, not thrown.
            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个任务未开始成功");
            }
        }

        private void StopTasks(Dictionary<int, UploadStateEnum> dicTaskIdAndUploadState,
            out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();

            //获取需要停止的任务数组
            List<int> lstTaskIds = new List<int>();
            UploadStateEnum uploadState;
            foreach (int taskId in dicTaskIdAndUploadState.Keys)
            {
                uploadState = dicTaskIdAndUploadState[taskId];
                    // Same flow as BeginTask but with a different state set: only RUNNING,
                    // UPLOADWAIT and TEMPORARYPAUSE tasks are stopped.
                    if ( uploadState== UploadStateEnum.RUNNING|| uploadState== UploadStateEnum.UPLOADWAIT|| uploadState== UploadStateEnum.TEMPORARYPAUSE)
                    {
                    lstTaskIds.Add(taskId);
                }
            }

            if (lstTaskIds.Count > 0)
            {
                int index = 0;
                int count = lstTaskIds.Count;
                this.MaxProgress = count;
                string info = "共有" + count + "个任务需要停止," + System.Environment.NewLine;
                foreach (int taskId in lstTaskIds)
                {
                    index++;
                    CurOpereateInfo = info + "正在停止第" + index + "个任务";
                    try
                    {
                        service.StopTask(taskId);
                    }
                    catch (Exception e)
                    {
                        ExceptionLog.WriteLog(e);
                        resultList.Add(taskId);
                    }
                    this.CurProgress += 1;
                }
            }

            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个任务未停止成功");
            }
        }
      
        /// <summary>
        /// Unlike start and stop, there is no state filter: every row passed in is attempted, and
        /// the failed DataRow objects themselves, not ids, go into resultList.
        /// </summary>
        private void DeleteTask(List<DataRow> lstTaskRows,
            out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();

            if (lstTaskRows.Count > 0)
            {
                int index = 0;
                int count = lstTaskRows.Count;
                this.MaxProgress = count;
                string info = "共有" + count + "个任务需要删除," + System.Environment.NewLine;

                BaseService baseService = new BaseService();
                IList<Entity> entityList = baseService.GetShopList();
                // Maps each shop's id to its sysId. The map is built once before the loop and
                // passed to every DeleteTask call.
                Dictionary<int, int> sysIds = new Dictionary<int, int>();
                foreach (Entity entity in entityList)
                {
                    // If the shop list repeats an id, the first sysId seen is kept and later ones
                    // are ignored.
                    if (!sysIds.ContainsKey(entity.GetInt("id")))
                    {
                        sysIds.Add(entity.GetInt("id"), entity.GetInt("sysId"));
                    }
                }
                foreach (DataRow taskRow in lstTaskRows)
                {
                    index++;
                    CurOpereateInfo = info + "正在删除第" + index + "个任务";
                    try
                    {
                        service.DeleteTask(taskRow, sysIds);
                    }
                    catch (Exception e)
                    {
                        ExceptionLog.WriteLog(e);
                        resultList.Add(taskRow);
                    }
                    this.CurProgress += 1;
                }
            }

            if (resultList.Count > 0)
            {
                ex = new Exception("共有" + resultList.Count + "个任务未删除成功");
            }
        }

        public void OnShowUploadMsg(ref string uploadMsg)
        {
            uploadMsg = service.GetUploadMsg();
        }
        public int GetUploadCount(int shopId)
        {
            return service.GetUploadCount(shopId);
        }
    }
}
