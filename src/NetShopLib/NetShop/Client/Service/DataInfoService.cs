/*
 * Counts the download tasks and upload task details of the signed-in user's shops that are not
 * deleted, and returns both counts in one DTO.
 */
using DataUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The download and upload figures of the signed-in user's shops.
    /// </summary>
    public class DataInfoService : BaseService
    {
        /// <summary>
        /// Both counts share this filter, with UserName bound as {0}.
        /// </summary>
        private const string UserShops = "shopId in (select id from sys_shop where isDelete=0 and sszgUserName={0})";

        public DataInfoDTO GetDownloadAndUploadInfo()
        {
            // Upload details marked del are left out of their count, while download tasks are
            // counted without such a filter.
            return new DataInfoDTO
            {
                DownloadTaskCount = DbUtil.GetIntBySql("select count(*) from sys_downloadTask where " + UserShops, UserName),
                UploadTaskCount = DbUtil.GetIntBySql("select count(*) from sys_uploadTaskDetail where del=0 and " + UserShops, UserName)
            };
        }
    }
}
