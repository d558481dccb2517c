/*
 * Loads shop lists and task conditions and saves download tasks through DownloadTaskService,
 * handing each result to IDownloadTaskView.
 */
using System;
using System.Collections.Generic;
using CommonUtil;
using NetShopClientService;
using NetShopClientDTO;
using NetShopEngine;
using NetShopClientIView;

namespace NetShopClientPresenter
{
    public class DownloadTaskPresenter : BasePresenter
    {
        private IDownloadTaskView view;
        private DownloadTaskService service;

        public DownloadTaskPresenter(IDownloadTaskView view)
        {
            this.view = view;
            this.service = new DownloadTaskService();
        }
        /// <summary>
        /// 绑定shop下拉列表
        /// </summary>

        public void OnDisplayShop()
        {
            // Service errors are not caught here and reach the caller.
            IList<DataUtil.Entity> list = service.GetUserShops();
            view.DisplayShop(list);

        }
        public void GetConditionByTaskId(int taskId,ContentTypeEnum type)
        {
            // The new DTO is replaced at once by the service result, which is what the view
            // receives.
            DownloadTaskDTO custom = new DownloadTaskDTO();
             custom= service.GetConditionByTaskId(taskId,type);
             view.AfterGetCondition(custom);
        }
        
        /// <summary>
        /// 保存下载
        /// </summary>
        /// <param name="downloadTaskDTO"></param>
        public void SaveDownLoadTask(IList<DownloadTaskDTO> downloadTaskDTO)
        {
            // Errors here are not logged; the view gets null on success or the caught exception,
            // and no exception leaves the method.
            Exception ex = null;
            try
            {
                service.SaveDownLoadTask(downloadTaskDTO);
            }
            catch (Exception exc)
            {
                ex = exc; 
            }
            view.afterSave(ex);
        }

    }
}
