/*
 * Fetches the complaint type and state lists for the complaint download view and passes them to
 * AfterComplainInit.
 */
using NetShopClientIView;
using NetShopClientService;
using DataUtil;
using System.Data;
using OperateUtil;

namespace NetShopClientPresenter
{
    public class DownloadComplainPresenter: BasePresenter
    {
        private IDownloadComplainView view;

        private DownloadComplainService service;

        public DownloadComplainPresenter(IDownloadComplainView view)
        {
            this.view = view;
            service = new DownloadComplainService();
        }

        public void getComplainInit()
        {
            DataTable dt_typeList = null;
            DataTable dt_stateList = null;

            // The service fills both tables by reference. The state table is the first argument
            // here, while the view takes the type table first.
            service.getComplainInit(ref dt_stateList, ref dt_typeList);

            view.AfterComplainInit(dt_typeList, dt_stateList);
        }
    }
}
