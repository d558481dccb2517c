/*
 * Supplies the enumeration tables an order-download screen needs, each fetched by sysId from a
 * DownloadOrderService built in the constructor. Neither load method throws: every output starts
 * as null, and a failure is logged through WriteLog and handed back in ex. Callers must therefore
 * test ex or the tables before using them.
 */
using System;
using DataUtil;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using System.Windows.Forms;
using System.Data;
using NetShop.Client;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// 类名：DownloadOrderController<br/>
    /// 描述：下载订单控制
    /// </summary>
    public class DownloadOrderController : BaseController
    {
        /// <summary>
        /// 声明一个Dto类的类属性实例
        /// </summary>
        private DownLoadOrderDTO dto;

        /// <summary>
        /// 声明一个Service类的类属性实例
        /// </summary>
        private DownloadOrderService service;

        /// <summary>
        /// 初始化 DownloadOrderController 类的新实例
        /// </summary>
        public DownloadOrderController()
        {
            service = new DownloadOrderService();
            dto = new DownLoadOrderDTO();
        }

        /// <summary>
        /// 初始化枚举数据
        /// </summary>
        /// <param name="dtOrderState">订单状态枚举数据集</param>
        /// <param name="dtComplainState">投诉状态枚举数据集</param>
        /// <param name="dtSalesServiceState">售后状态枚举数据集</param>
        /// <param name="ex">异常错误信息</param>
        public void onLoad(out DataTable dtOrderState, out DataTable dtComplainState, out DataTable dtSalesServiceState, out Exception ex, int sysId)
        {
            // The out values are cleared first so they are defined even when the service throws. A
            // table fetched before the failure, such as order states when complaint states fail,
            // keeps its value while the later ones stay null.
            ex = null;
            dtOrderState = null;
            dtComplainState = null;
            dtSalesServiceState = null;
            try
            {
                dtOrderState = service.GetOrderStateDate(sysId);
                dtComplainState = service.GetComplainStateDate(sysId);
                dtSalesServiceState = service.GetSalesServiceStateDate(sysId);
            }
            catch (Exception err)
            {
                ex = err;
                WriteLog(err, "获取订单枚举数据出现异常");
            }
        }

        /// <summary>
        /// 获取Amazon下载订单的订单状态
        /// </summary>
        /// <param name="dtOrderState"></param>
        /// <param name="ex"></param>
        /// <param name="sysId"></param>
        public void onLoadAmazon(out DataTable dtOrderState, out Exception ex, int sysId)
        {
            ex = null;
            dtOrderState = null;
            try
            {
                // Only order states are loaded on this path; there are no complaint or after-sales
                // tables here.
                dtOrderState = service.GetAmazonOrderStateData(sysId);
            }
            catch (Exception err)
            {
                ex = err;
                WriteLog(err, "获取订单枚举数据出现异常");
            }
        }
    }
}
