/*
 * Handles download tasks: it lists the user's shops, reads a task's conditions, saves task lists
 * and reads order-state tables, all by forwarding to one DownloadTaskService. SaveDownLoadTask
 * reports failure by returning the exception rather than throwing it.
 */
using System;
using System.Collections.Generic;
using NetShop.Client.Service;
using DataUtil;
using System.Collections;
using CommonUtil;
using NetShop.OperateUtil;
using CommonText;
using NetShopEngine;
using System.Data;
using NetShop.Client.DTO;

namespace NetShop.Client.Controller
{
    public class DownloadTaskController : BaseController
    {
       private DownloadTaskService service;

       #region 构造函数
       public DownloadTaskController()
        {
            service = new DownloadTaskService();
        }
       #endregion
        #region 初始化
       public IList<Entity> OnDisplayShop() 
       {
           
           // The empty list is replaced by the service's result.
           IList<Entity> shopNameList=new List<Entity>();
           shopNameList = service.GetUserShops();
           return shopNameList;
       }
       public DownloadTaskDTO GetConditionByTaskId(int taskId, ContentTypeEnum type)//根据任务ID取得下载条件限时类型
       {
           DownloadTaskDTO taskdto = new DownloadTaskDTO();
           taskdto = service.GetConditionByTaskId(taskId, type);
           return taskdto;
       }
       /// <summary>
        /// 保存下载任务信息
        /// </summary>
        /// <param name="downloadTaskDTO"></param>
        /// <returns></returns>
       public Exception SaveDownLoadTask(IList<DownloadTaskDTO> downloadTaskDTO) 
       {
           // Returns null on success and the caught exception on failure. Nothing is thrown or
           // logged here, so callers must check the returned value.
           Exception ex = null;
           try
           {
               service.SaveDownLoadTask(downloadTaskDTO);
           }
           catch (Exception err) 
           {
               ex = err ;
           
           }
           return ex;
       }
       public DataTable GetOrderStateData(int sysId)
       {
           return service.GetOrderStateData(sysId);
       }
       /// <summary>
       /// 获得所有订单状态
       /// </summary>
       /// <returns></returns>
       public DataTable GetOrderState()
       {
           // Reads every order state from the service's enum table under the code "ddzt".
           return service.GetEnumDt("ddzt");
       }
        #endregion
    }
}
