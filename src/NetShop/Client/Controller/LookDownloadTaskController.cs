/*
 * Looks up download-task details through LookDownloadTaskService: the platform id and name for a
 * shop, and the conditions a download task was started with.
 */
using DataUtil;
using NetShop.OperateUtil;
using NetShopEngine;

using NetShop.Client.Service;
using NetShop.Client.DTO;

namespace NetShop.Client.Controller
{
    public class LookDownloadTaskController : BaseController
    {
        private LookDownloadTaskService service;
        public LookDownloadTaskController()
        {
            service = new LookDownloadTaskService();
        }

        public void GetSysID(int shop_id, out int sys_id, out string name)
        {
            // The outputs start as 0 and an empty string, and keep those values unless the service
            // assigns them through its ref parameters.
            sys_id = 0;
            name = string.Empty;
            service.GetSysID(shop_id, ref sys_id, ref name);
        }
        /// <summary>
        /// 查询任务下载时所选条件
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public DownloadTaskDTO GetConditionByTaskId(int taskId, ContentTypeEnum type)
        {
            DownloadTaskDTO dto = new DownloadTaskDTO();
            // The service result replaces the new DTO, so the caller gets whatever the service
            // returns.
            dto = service.GetConditionByTaskId(taskId, type);
            return dto;
        }
    }
}
