/*
 * Saves per-item download tasks for a shop and platform, and reads the quota and service-status
 * text shown on the download screen. Both calls go to one SpecificProductDownloadService created
 * with the controller. Unlike the other controllers here, this class does not derive from
 * BaseController, so it has no WriteLog and catches nothing.
 */
using System.Collections.Generic;
using NetShop.Client.DTO;
using NetShop.Client.Service;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// 单品下载M层
    /// </summary>
    public class SpecificProductDownloadController
    {
        /// <summary>
        /// Set by a field initializer; the class has no constructor.
        /// </summary>
        private SpecificProductDownloadService servise = new SpecificProductDownloadService();

        /// <summary>
        /// 保存指定商品的下载任务
        /// </summary>
        /// <param name="lstSpecificProductDto">指定商品的下载明细</param>
        /// <param name="shopId">店铺ID</param>
        /// <param name="sysId">平台类型</param>
        /// <param name="isProduct">是否为商品</param>
        /// <returns></returns>
        public bool OnSaveClose(List<DownloadTaskDetailDTO> lstSpecificProductDto,
            int shopId, int sysId, bool isProduct)
        {
            // isProduct goes to the service unchanged along with the details list. The result is
            // the service's success flag.
            return servise.SaveSpecificProducts(lstSpecificProductDto, shopId, sysId, isProduct);
        }

        /// <summary>
        /// 根据本地服务获得相关信息
        /// </summary>
        /// <param name="serviceCode">本地服务终端号</param>
        /// <param name="lbMessageStr">提示信息</param>
        /// <param name="lbMessageShow">定制类服务下载情况提示的显示状态</param>
        /// <param name="lklbActionStr">提示信息</param>
        /// <param name="lklbActionShow">定制类服务下载情况提示的显示状态</param>
        /// <param name="isNoLimit">是否不限额</param>
        /// <param name="todayUseCount">今日已用数量</param>
        public void GetPayMessage(out string serviceCode, out string lbMessageStr,
            out bool lbMessageShow, out string lklbActionStr, out bool lklbActionShow,
            out bool isNoLimit, out int todayUseCount)
        {            
            // Because these are out parameters, the service must assign all seven, so every output
            // is set when the call returns normally.
            servise.GetPayMessage(out serviceCode, out lbMessageStr, out lbMessageShow,
                out lklbActionStr, out lklbActionShow, out isNoLimit, out todayUseCount);
        }
    }
}
