/*
 * Loads appraisal data for the appraisal detail screen through one AppraiseDetailService created
 * in the constructor. Each method writes its results into ref parameters, and on failure it logs
 * the exception and stores it in the ref ex instead of throwing.
 */
using System;
using System.Data;
using NetShop.Client.Service;
using NetShop.Client.DTO;

namespace NetShop.Client.Controller
{
    public class AppraiseDetailController : BaseController
    {
        private AppraiseDetailService service;

        public AppraiseDetailController()
        {
            service = new AppraiseDetailService();
        }

        /// <summary>
        /// 获取商品图片
        /// </summary>
        public void OnLoadPhoto(AppraiseDetailDTO dto, ref AppraiseDetailDTO newdto, ref Exception ex)
        {
            // On success only newdto changes and ex keeps the value the caller passed in; on
            // failure newdto keeps its old value.
            try
            {
                newdto = service.GetProductPhoto(dto);
            }
            catch (Exception ers)
            {
                ex = ers;
                WriteLog(ers, "获取商品图片出现异常");
            }
        }

        public void OnLoadAppraiseProduct(AppraiseDetailDTO dto, ref AppraiseDetailDTO newdto, ref Exception ex)
        {
            try
            {
                newdto = service.GetAppraiseProductDetail(dto);
            }
            catch (Exception ers)
            {
                ex = ers;
                WriteLog(ers, "获取评价详细信息出现异常");
            }
        }


        /// <summary>
        /// 获取投诉原因列表
        /// </summary>
        public void OnLoad(int sysId, ref DataTable dt, ref DataTable dtAppraiseLevel, ref AppraiseDetailDTO dto, ref Exception ex)
        {
            try
            {
                // Both tables come from the same try block, so if the reason lookup throws,
                // dtAppraiseLevel is not loaded; the dto parameter is not touched.
                dt = service.GetBadAppraiseReason(sysId);
                dtAppraiseLevel = service.GetAppraiseLevel(sysId);
            }
            catch (Exception ers)
            {
                ex = ers;
                WriteLog(ers, "获取投诉原因出现异常");
            }
        }
    }
}
