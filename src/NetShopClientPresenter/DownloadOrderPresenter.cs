/*
 * Loads three lookup tables for the order download view: order states, complaint states and
 * after-sales service states. It passes them to Initial together with any exception, logging
 * failures.
 */
using System;
using NetShopClientIView;
using NetShopClientDTO;
using NetShopClientService;

namespace NetShopClientPresenter
{
    public class DownloadOrderPresenter : BasePresenter
    {
        private DownLoadOrderDTO dto;
        private IDownloadOrderView view;
        private DownloadOrderService service;

        public DownloadOrderPresenter(IDownloadOrderView view)
        {
            this.view = view;
            service = new DownloadOrderService();
            dto = new DownLoadOrderDTO();
        }

        public void onLoad()
        {
            Exception ex = null;
            System.Data.DataTable dtorder = null;
            System.Data.DataTable dtComplain = null;
            System.Data.DataTable dt_ServiceDate = null;
            try
            {
                dtorder = service.GetOrderStateDate();
                dtComplain = service.GetComplainStateDate();
                dt_ServiceDate = service.GetSalesServiceStateDate();
            }
            catch (Exception exc)
            {
                ex = exc;
                WriteLog(exc, "获取订单枚举数据出现异常");
            }
            // Initial is called even on failure, and any table whose fetch failed or was never
            // reached stays null. For example, if the complaint query throws, dtorder is filled
            // and the other two are null.
            view.Initial(dtorder, dtComplain, dt_ServiceDate, ex);
        }
    }
}
