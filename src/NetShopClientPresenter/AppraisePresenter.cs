/*
 * Connects the product appraisal view to AppraiseService. It fetches appraisal rows for an order's
 * products and shows them. It saves an appraisal and reports the outcome through AfterCommit,
 * passing the caught exception (or null) and the save flag.
 */
using System;
using System.Collections.Generic;
using NetShopClientService;
using NetShopClientIView;
using NetShopClientDTO;
using DataUtil;

namespace NetShopClientPresenter
{
    public class AppraisePresenter : BasePresenter
    {
        private AppraiseDTO dto;

        private AppraiseService service;

        private IAppraiseView view;

        public AppraisePresenter(IAppraiseView view)
        {
            this.view = view;
            service = new AppraiseService();
            dto = new AppraiseDTO();
        }
        /// <summary>
        /// 根据订单商品的基本信息，展示商品评论信息
        /// </summary>
        /// <param name="dto"></param>
        public void OnDisplayAppraiseProduct(AppraiseDTO dto)
        {
            // No exception is caught here, unlike OnCommit. A service failure propagates to the
            // caller and the view is not updated.
            IList<Entity> result = service.GetappraiseProduct(dto);
            view.DisplayAppraiseProduct(result);
        }


        /// <summary>
        /// 保存商品评论信息
        /// </summary>
        public void OnCommit(AppraiseDTO dto, bool isUpoad)
        {
            bool suc = true;
            Exception ex = null;
            try
            {
                suc = service.Save(dto, isUpoad);
            }
            catch (Exception exc)
            {
                ex = exc;
                WriteLog(ex);
            }
            // The view is told in every case. If Save throws, it gets that exception with suc
            // still at its initial true. Otherwise it gets null and the value Save returned.
            view.AfterCommit(ex, suc);
        }
    }
}
