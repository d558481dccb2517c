/*
 * Holds the download-category view and a DownloadCategoryService; apart from what BasePresenter
 * supplies, it defines no operations of its own.
 */
using NetShopClientIView;
using NetShopClientService;

namespace NetShopClientPresenter
{
    public class DownloadCategoryPresenter : BasePresenter
    {
        private IDownloadCategoryView view;

        private DownloadCategoryService service;
        
        public DownloadCategoryPresenter(IDownloadCategoryView view)
        {
            this.view = view;
            service = new DownloadCategoryService();
        }
    }
}
