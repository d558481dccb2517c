/*
 * Holds a ship-template download view and a DownloadShipTemplateService created at construction;
 * no operations are defined here beyond what BasePresenter supplies.
 */
using NetShopClientIView;
using DataUtil;
using NetShopClientService;
using NetShopClientDTO;
using CommonUtil;

namespace NetShopClientPresenter
{
    public class DownloadShipTemplatePresenter:BasePresenter
    {
        private IDownloadShipTemplateView view;
        private DownloadShipTemplateService service;

        public DownloadShipTemplatePresenter(IDownloadShipTemplateView view)
        {
            this.view = view;
            this.service = new DownloadShipTemplateService();
        }
    }
}
