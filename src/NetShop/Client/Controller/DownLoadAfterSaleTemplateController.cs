/*
 * Creates a DownloadAfterSaleTemplateService when constructed; it exposes nothing beyond what
 * BaseController provides.
 */
using NetShop.Client.Service;
using DataUtil;

namespace NetShop.Client.Controller
{
    public class DownLoadAfterSaleTemplateController : BaseController
    {
        private DownloadAfterSaleTemplateService service;

        #region 构造函数

        public DownLoadAfterSaleTemplateController()
        {
            service = new DownloadAfterSaleTemplateService();
        }

        #endregion
    }
}
