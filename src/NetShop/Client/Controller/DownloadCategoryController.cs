/*
 * Controller that only creates and holds a DownloadCategoryService.
 */
using NetShop.Client.Service;

namespace NetShop.Client.Controller
{
    public class DownloadCategoryController : BaseController
    {
        private DownloadCategoryService service;
        public DownloadCategoryController()
        {
            service = new DownloadCategoryService();
        }
    }
}
