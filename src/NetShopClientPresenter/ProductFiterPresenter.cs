/*
 * Fetches the shop's normal and agent category tables and hands both to the filter view.
 */
using System.Data;
using NetShopClientService;
using NetShopClientDTO;
using NetShopClientIView;
using DataUtil;


namespace NetShopClientPresenter
{
    public class ProductFiterPresenter
    {
        private ProductFiterService service;
        private IProductFiterView view;
        public ProductFiterPresenter(IProductFiterView view)
        {
            this.view = view;
            service = new ProductFiterService();
        }
        /// <summary>
        /// 获取网店分类
        /// </summary>
        public void getShopSort()
        {
            // Both tables start empty and are passed by reference. The view gets whatever tables
            // the service leaves in the two variables.
            DataTable dt_normal = new DataTable();
            DataTable dt_agent = new DataTable();
            service.getShopSort(ref dt_normal, ref dt_agent);
            view.AfterGetShopSort(dt_normal, dt_agent);
        }
    }
}
