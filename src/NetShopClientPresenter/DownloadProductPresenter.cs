/*
 * Presenter that fills the product-download view's pick lists. Shop categories, product statuses
 * and recommendation options each come from DownloadProductService and go straight to a matching
 * view initializer. Nothing is caught, so a failing query propagates to the caller and the view
 * method is not reached. The down-history option is set up by the view alone, with no service
 * call.
 */
using NetShopClientIView;
using NetShopClientService;
using System.Data;

namespace NetShopClientPresenter
{
    public class DownloadProductPresenter:BasePresenter
    {
        /// <summary>
        /// 声明接口对象
        /// </summary>
        private IDownloadProductView view;
        private DownloadProductService service;

        public DownloadProductPresenter(IDownloadProductView view)
        {
            this.view = view;
            service = new DownloadProductService();
        }
        /// <summary>
        /// 根据ShopId 获取店铺分类
        /// </summary>
        /// <param name="shopId"></param>
        public void OnInitialShopCategory(int shopId)
        {
            DataTable dt = service.GetShopCategoryByShopId(shopId);
            view.InitialShopCategory(dt);
        }
        /// <summary>
        /// 根据Id 获取商品状态
        /// </summary>
        /// <param name="sysId"></param>
        public void OnInitialProductStatus(int sysId)
        {
            DataTable dt = service.GetProductStatusBySysId(sysId);
            view.InitialProductStatus(dt);
        }

        /// <summary>
        /// 初始化推荐分类
        /// </summary>
        public void OnInitialRecommend()
        {
            DataTable dt = service.GetRecommend();
            view.InitialRecommend(dt);
        }
        
        /// <summary>
        /// 初始化是否下架历史
        /// </summary>
        public void OnInitialIsDownHistroy()
        {
            // Only forwards to the view; no data is loaded here.
            view.InitialIsDownHistroy();
        }
    }
}
