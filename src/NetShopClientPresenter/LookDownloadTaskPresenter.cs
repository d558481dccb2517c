/*
 * Looks up a shop's system ID and a download task's stored query condition, and passes each
 * service result straight to ILookDownloadTaskView.
 */
using NetShopClientIView;
using NetShopClientDTO;
using NetShopClientService;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 查看下载任务PM类
    /// </summary>
    public class LookDownloadTaskPresenter : BasePresenter
    {
        ILookDownloadTaskView view = null;
        LookDownloadTaskService service = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="view">界面类接口</param>
        public LookDownloadTaskPresenter(ILookDownloadTaskView view)
        {
            this.view = view;
            service = new LookDownloadTaskService();
        }

        /// <summary>
        /// 获取店铺的系统ID
        /// </summary>
        public void GetSysID(int shop_id)
        {
            // The service fills sysId and msg through ref, and whatever it leaves in them,
            // including the initial 0, goes to the view unchanged.
            int sysId = 0;
            string msg = string.Empty;
            service.GetSysID(shop_id, ref sysId, ref msg);
            view.AfterGetSysId(sysId, msg);
        }

        public void GetConditionByTaskId(int taskId, NetShopEngine.ContentTypeEnum type)
        {
            DownloadTaskDTO downloadTaskDTO = new DownloadTaskDTO();
            // The task ID and content type together select the stored condition.
            downloadTaskDTO = service.GetConditionByTaskId(taskId, type);
            view.AfterGetGetCondition(downloadTaskDTO);
        }
    }
}
