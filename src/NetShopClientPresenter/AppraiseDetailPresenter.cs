/*
 * Drives an appraisal-detail view: each load method asks AppraiseDetailService for data, logs a
 * caught exception with a fixed message through WriteLog, and then calls back the view with the
 * data and that exception, so the view decides how to show a failure. OnLoadPhoto and
 * OnLoadAppraiseProduct store the service result in the dto field, which OnLoad later passes to
 * the view's Initial call.
 */
using System;
using System.Data;
using NetShopClientIView;
using NetShopClientDTO;
using NetShopClientService;

namespace NetShopClientPresenter
{
    public class AppraiseDetailPresenter : BasePresenter
    {
        private AppraiseDetailDTO dto;
        private IAppraiseDetailView view;
        private AppraiseDetailService service;

        public AppraiseDetailPresenter(IAppraiseDetailView view)
        {
            this.view = view;
            this.service = new AppraiseDetailService();
        }

        public void OnLoadPhoto(AppraiseDetailDTO dto)
        {
            Exception ex = null;
            try
            {
                this.dto = service.GetProductPhoto(dto);
            }
            catch (Exception e)
            {
                ex = e;
                this.WriteLog(ex, "获取商品图片出现异常");
            }
            this.view.AfterLoadPhoto(dto, ex);
        }

        public void OnLoadAppraiseProduct(AppraiseDetailDTO dto)
        {
            Exception ex = null;
            try
            {
                this.dto = service.GetAppraiseProductDetail(dto);
            }
            catch (Exception e)
            {
                ex = e;
                this.WriteLog(ex, "获取评价详细信息出现异常");
            }
            this.view.AfterLoadAppraiseProduct(dto, ex);
        }

        /// <summary>
        /// 获取差评原因和评价等级
        /// </summary>
        public void OnLoad()
        {
            Exception ex = null;
            DataTable dt = null;
            DataTable dt2 = null;
            // Both tables are read in one try block, so if the first call throws, dt2 also stays
            // null and the view receives two nulls plus the exception.
            try
            {
                dt = service.GetBadAppraiseReason();
                dt2 = service.GetAppraiseLevel();
            }
            catch (Exception e)
            {
                ex = e;
                this.WriteLog(ex, "获取投诉原因出现异常");
            }
            this.view.Initial(dt,dt2, dto, ex);
        }
    }
}
