/*
 * Reads logistics bill details and templates and saves bill edits for the print view, using three
 * services. Each method calls a service inside try and logs any exception with a message. It then
 * calls the view's After... callback with the result and the exception, which is null on success.
 */
using System;
using System.Collections.Generic;
using CommonUtil;
using NetShopClientService;
using NetShopClientDTO;
using System.Data;
using NetShopClientIView;

namespace NetShopClientPresenter
{
    public class LogisiticsBillPrintPresenter : BasePresenter
    {
        private LogisiticsBillPrintService service;
        private LogisiticsBillDetailService detailService;
        /// <summary>
        /// The template list comes from LogisticsTemplateService, the same service
        /// LogisticsTemplatePresenter uses.
        /// </summary>
        private LogisticsTemplateService Tmpservice;
        private ILogisticsBillPrintView view;

        public LogisiticsBillPrintPresenter(ILogisticsBillPrintView view)
        {
            this.view = view;
            this.service = new LogisiticsBillPrintService();
            this.detailService = new LogisiticsBillDetailService();
            this.Tmpservice = new LogisticsTemplateService();
        }
        /// <summary>
        /// 绑定详情
        /// </summary>
        /// <param name="billId"></param>
        public void OnBindData(int billId)
        {
            Exception ex = null;
            // On failure the view gets a null entity together with the exception.
            DataUtil.Entity ety = null;
            try
            {
                ety = detailService.GetSingleRowBillEntityById(billId);
            }
            catch (Exception exc)
            {
                ex = exc;
                this.WriteLog(exc, "绑定快递单详细信息时出错");
            }
            view.AfterBindData(ety, ex);
        }
        /// <summary>
        /// 绑定模板
        /// </summary>
        public void OnGetLogisticsTemplate(string shipCompanyName)
        {
            Exception ex = null;
            // A failed lookup leaves the data set null.
            DataSet dts = null;
            try
            {
                dts = service.GetLogisticsTemplate(shipCompanyName);
            }
            catch (Exception exc)
            {
                ex = exc;
                this.WriteLog(exc, "获取快递单模板信息出错");
            }
            view.AfterGetLogisticsTemplate(dts, ex);
        }

        /// <summary>
        /// 自动加载模板
        /// </summary>
        public void OnGetLgstTmpDTO()
        {
            // The list starts empty, so a failed load gives the view an empty list rather than
            // null.
            List<LogisticsTemplateDTO> lgstTmpDTO = new List<LogisticsTemplateDTO>();
            Exception ex = null;
            try
            {
                lgstTmpDTO = Tmpservice.GetLgstTmpDTO();
            }
            catch (Exception exc)
            {
                ex = exc;
                this.WriteLog(exc, "获取模板列表出现异常");
            }
            view.AfterLoadTmp(lgstTmpDTO, ex);
        }

        public void OnEditLogisticsDetail(LogisiticsBillDetailDTO detaiDTO)
        {
            Exception ex = null;
            try
            {
                // Saved through the print service, not through the detail service used for
                // loading.
                this.service.EditLogisticsBill(detaiDTO);
            }
            catch (Exception exc)
            {
                ex = exc;
                this.WriteLog(exc, "编辑快递单详情出现异常");
            }
            view.AfterEditLogisticsDetail(ex);
        }
    }
}
