/*
 * Forwards two queries to services it creates in its constructor and returns their results
 * unchanged: the shop table from LeftSpineService and the download and upload info from
 * DataInfoService.
 */
using System.Data;

using NetShop.Client.DTO;
using NetShop.Client.Service;

namespace NetShop.Client.Controller
{
    public class DataInfoController : BaseController
    {
        LeftSpineService leftSpineService;
        DataInfoService dataInfoService;
        public DataInfoController()
        {
            leftSpineService = new LeftSpineService();
            dataInfoService = new DataInfoService();
        }

        public DataTable GetShopDt()
        {
            return leftSpineService.GetShopDt();
        }

        public DataInfoDTO GetDownAndUploadInfo()
        {
            return dataInfoService.GetDownloadAndUploadInfo();
        }
    }
}
