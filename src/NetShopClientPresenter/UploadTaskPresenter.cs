/*
 * Presenter for creating upload tasks. It loads the user's shops, selects pending upload data by
 * content type and shop, deletes or saves chosen items, and can save many tasks inside a
 * progress-bar operation. ExcFactInProgessBar handles a search code and a save code. For save,
 * SaveTasks creates each task in its own transaction on one shared db helper, and failed tasks are
 * rolled back, logged and collected so the rest are still created.
 */
using System;
using System.Collections.Generic;
using NetShopClientIView;
using NetShopClientService;
using OperateUtil;
using DataUtil;
using NetShopEngine;

namespace NetShopClientPresenter
{
    public class UploadTaskPresenter : BasePresenter
    {
        private IUploadTaskView view;
        private UploadTaskService service;
        public UploadTaskPresenter(IUploadTaskView view)
        {
            this.view = view;
            this.service = new UploadTaskService();
        }

        public void OnLoad()
        {
            IList<Entity> shops = service.GetUserShops();
            this.view.AfterLoad(shops);
        }

        public void OnSelectUploadData(IList<WaitUploadData> lstWaitUploadData)
        {
            // Passes the given list straight back to the view without touching the service.
            this.view.AfterSelectUploadData(lstWaitUploadData);
        }

        public void OnDeleteData(List<WaitUploadData> lstWaitDeleteWaitUploadData)
        {
            // Errors are logged and swallowed here; the view is not told whether the delete
            // worked.
            try
            {
                service.DeleteData(lstWaitDeleteWaitUploadData);
            }
            catch (Exception ex)
            {
                ExceptionLog.WriteLog(ex);
            }
        }

        public void OnSaveTask(List<WaitUploadData> lstWaitUploadData)
        {
            // This saves the whole list in one service call with no try, so a failure propagates
            // to the caller.
            service.SaveTask(lstWaitUploadData);
        }

        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;
            if (excCode == "getdata_search")
            {
                this.CurOpereateInfo = this.ExcText;
                // Expects argArr to hold the selected content types, then the shops; the selected
                // data is the only result.
                IList<ContentTypeEnum> selectedSources = argArr[0] as IList<ContentTypeEnum>;
                IList<Entity> shops = argArr[1] as IList<Entity>;
                IList<WaitUploadData> data = service.SelectUploadData(selectedSources, shops);
                resultList.Add(data);
            }
            else if (excCode == "save")
            {
                List<WaitUploadData> lstWaitUploadData = argArr[0] as List<WaitUploadData>;
                SaveTasks(lstWaitUploadData, out ex, out resultList);
            }
        }

        private void SaveTasks(List<WaitUploadData> lstWaitUploadData, out Exception ex, out IList<object> resultList)
        {
            ex = null;
            resultList = new List<object>();
            // One helper serves every task, and each task gets its own BeginTransaction followed
            // by Commit or Rollback, so one failure does not undo tasks already committed.
            IDbHelper helper=DbHelperFactory.GetDbHelper();
            int curprogress = 0;
            int taskCount = lstWaitUploadData.Count;
            string preInfo = "共有" + taskCount + "条上传任务需要创建," + Environment.NewLine;

            foreach (WaitUploadData task in lstWaitUploadData)
            {
                // The shown number is one past the current progress, so with 3 tasks and
                // CurProgress starting at 0 the messages read 1, 2 and 3.
                curprogress = this.CurProgress + 1;
                this.CurOpereateInfo = preInfo + "正在创建第" + curprogress + "条上传任务";
                try
                {
                    helper.BeginTransaction();
                    service.SaveTask(helper,task);
                    helper.Commit();
                }
                catch (Exception e)
                {
                    helper.Rollback();
                    // For save, resultList collects the tasks that failed, not the created ones.
                    resultList.Add(task);
                    ExceptionLog.WriteLog(e);
                }
                // Progress advances after each task, whether it succeeded or failed.
                this.CurProgress += 1;
            }
            if (resultList.Count > 0)
            {
                // Example: 3 tasks with the second failing leave one task in resultList and an
                // exception reporting 1 task not created.
                ex = new Exception("共有" + resultList.Count + "条上传任务未创建成功");
            }
        }
    }
}
