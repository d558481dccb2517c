/*
 * Presenter for check-complete results. It owns a CheckCompleteRsltService created in the
 * constructor and a view passed in. Each public method calls the service and then hands the
 * outcome on: paging results and delete status go to view callbacks, while the product entity is
 * returned to the caller. No exceptions are caught here, so service failures reach the caller.
 */
using System.Collections.Generic;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientService;
using DataUtil;

namespace NetShopClientPresenter
{

    /// <summary>
    /// 说明:用来表示检查完成结果的对Presenter
    /// </summary>
    public class CheckCompleteRsltPresenter
    {
        /// <summary>
        /// 声明检查完成结果的服务
        /// </summary>
        CheckCompleteRsltService service;

        /// <summary>
        /// 声明检查结果的接口
        /// </summary>
        ICheckCompleteRsltView view;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="view">接口</param>
        public CheckCompleteRsltPresenter(ICheckCompleteRsltView view) {
            this.view = view;
            this.service = new CheckCompleteRsltService();
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="pageIndex">当前第几页</param>
        /// <param name="pageSize">页的大小</param>
        public void GetCheckCompleteInfo(int pageIndex, int pageSize)
        {

            // Both locals are assigned through the out parameters below, so these starting values
            // are always replaced before the view sees them.
            IList<EntityCustom> drList = new List<EntityCustom>();
            int totalPage = 0;
            service.GetCheckCompleteInfo(pageIndex, pageSize, out totalPage, out drList);
            this.view.AfterGridViewBing(drList, totalPage);
        }


        /// <summary>
        /// 获取产品实体类
        /// </summary>
        /// <param name="productId">产品Id</param>
        /// <returns></returns>
        public Entity GetProductEntity(string productId) {
            return this.service.GetProductEntity(productId);
        }


        /// <summary>
        /// 操作:删除检查结果
        /// </summary>
        /// <param name="data_id">检查检索结果表的主键</param>
        public void DelCompleteById(string data_id)
        {
            // The view receives the service's boolean as is; there is no try, so a delete that
            // throws never reaches AfterDelCompleteById.
            bool result= this.service.DelCompleteById(data_id);
            this.view.AfterDelCompleteById(result);
        }
    }
}
