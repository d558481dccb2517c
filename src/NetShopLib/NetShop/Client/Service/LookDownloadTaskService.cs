using DataUtil;
using NetShop.Client.DTO;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Shows a download task: its shop and the conditions it was made with.
    /// </summary>
    public class LookDownloadTaskService : BaseService
    {
        /// <summary>
        /// The shop's platform and name; both stay as given when there is no such shop.
        /// </summary>
        public void GetSysID(int shopId, ref int sysId, ref string name)
        {
            Entity shop = GetShopEntityByShopId(shopId);
            if (shop == null)
            {
                return;
            }
            sysId = shop.GetInt("sysId");
            name = shop.GetString("name");
        }

        public DownloadTaskDTO GetConditionByTaskId(int taskId, ContentTypeEnum type)
        {
            return new DownloadTaskService().GetConditionByTaskId(taskId, type);
        }
    }
}
