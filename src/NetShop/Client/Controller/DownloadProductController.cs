/*
 * Supplies the download-product screen with its lookup lists. Each method returns the DataTable
 * from one call on the DownloadProductService created in the constructor, adding no caching or
 * error handling.
 */
using NetShop.Client.Service;
using DataUtil;
using CommonUtil;
using NetShop.OperateUtil;
using CommonText;
using NetShopEngine;
using System.Data;
using NetShop.Client.DTO;


namespace NetShop.Client.Controller
{
    public class DownloadProductController : BaseController
    {
        private DownloadProductService service;
        #region 构造函数
        public DownloadProductController()
        {
            service = new DownloadProductService();
        }
        #endregion

        #region 初始化

        /// <summary>
        /// 获取店铺分类，邮费等下拉框内容
        /// </summary>
        /// <param name="shopId"></param>
        public DataTable OnInitialShopCategory(int shopId)
        {
            // shopId chooses which shop's categories and postage options are read.
            DataTable dt = service.GetShopCategoryByShopId(shopId);
            return dt;
        }

        /// <summary>
        /// 根据系统版本，获取宝贝状态及推荐数据
        /// </summary>
        public DataTable OnInitialProductStatus(int sysId)
        {
            // sysId chooses which product status and recommendation rows the service returns.
            DataTable dt = service.GetProductStatusBySysId(sysId); 
            return dt;
        }

        /// <summary>
        /// 获取推荐及深度分销内容
        /// </summary>
        public DataTable OnInitialRecommend()
        {
            DataTable dt = service.GetRecommend();
            return dt;
        }
        public void OnInitialIsDownHistroy()
        {
        }
        #endregion
    }
}
