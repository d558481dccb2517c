/*
 * Presenter holding a ship-address download view and its own new DownloadShipAddressService, with
 * no operations beyond what BasePresenter provides.
 */
using NetShopEngine;
using NetShopClientService;
using OperateUtil;
using NetShopClientDTO;
using DataUtil;
using CommonUtil;
using System.Windows.Forms;
using Config = OperateUtil.OperateConfig;
using NetShopClientIView;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 下载发货信息presenter
    /// </summary>
    public class DownloadShipAddressPresenter : BasePresenter
    {
        private IDownloadShipAddressView view;
        private DownloadShipAddressService service;

        public DownloadShipAddressPresenter(IDownloadShipAddressView view)
        {
            this.view = view;
            this.service = new DownloadShipAddressService();
        }
    }

}
