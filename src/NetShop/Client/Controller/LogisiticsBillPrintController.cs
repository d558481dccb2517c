/*
 * Handles logistics bill printing through three services: the print service for templates and
 * edits, the detail service for single-bill reads, and the template service for the template list.
 * Each method catches any exception, hands it back through the ref ex argument and logs it with a
 * fixed message through WriteLog. On failure the result argument keeps its earlier value, and ex
 * is not cleared on success, so callers should pass ex in as null.
 */
using System;
using System.Data;
using System.Collections.Generic;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using NetShopEngine;


namespace NetShop.Client.Controller
{
    public class LogisiticsBillPrintController: BaseController
    {
        private LogisiticsBillPrintService service;
        private LogisiticsBillDetailService detailService;
        private LogisticsTemplateService Tmpservice;

        #region 构造函数

        public LogisiticsBillPrintController()
        {
            // The three services are created once and reused by every call.
            service = new LogisiticsBillPrintService();
            detailService = new LogisiticsBillDetailService();
            Tmpservice=new LogisticsTemplateService();
        }

        #endregion

        #region 

        /// <summary>
        /// 绑定快递单详细信息
        /// </summary>
        public void OnBindData(int billId,ref DataUtil.Entity ent, ref Exception ex)
        {

            try
            {
                // Reads one bill's row by id as an Entity.
                ent = detailService.GetSingleRowBillEntityById(billId);
            }
            catch (Exception ex1)
            {
                ex = ex1;
                this.WriteLog(ex1,"绑定快递单详细信息时出错");
            }
        }


        /// <summary>
        /// 获取快递单模板信息
        /// </summary>
        /// <param name="shipCompanyName"></param>
        /// <param name="ds"></param>
        /// <param name="ex"></param>
        public void OnGetLogisticsTemplate(string shipCompanyName, ref DataSet ds, ref Exception ex)
        {
            try
            {
                // Loads the template DataSet for the named shipping company.
                ds = service.GetLogisticsTemplate(shipCompanyName);
            }
            catch (Exception err)
            {
                ex = err;
                this.WriteLog(err, "获取快递单模板信息出错");
            }
        }


        /// <summary>
        /// 获取模板列表
        /// </summary>
        /// <param name="lgstTmpDTO"></param>
        /// <param name="ex"></param>
        public void OnGetLgstTmpDTO(ref List<LogisticsTemplateDTO> lgstTmpDTO, ref Exception ex)
        {
            try
            {
                // The list comes from the template service, not from the print service.
                lgstTmpDTO = this.Tmpservice.GetLgstTmpDTO(true);

            }
            catch (Exception err)
            {
                ex = err;
                this.WriteLog(err, "获取模板列表出现异常");
            }
            
        }
        /// <summary>
        /// 编辑快递单详情
        /// </summary>
        /// <param name="detaiDTO"></param>
        /// <param name="ex"></param>
        public void OnEditLogisticsDetail(LogisiticsBillDetailDTO detaiDTO,ref Exception ex)
        {
            try
            {
                // Edits go through the print service, not through the detail service that reads
                // bills.
                this.service.EditLogisticsBill(detaiDTO);
            }
            catch (Exception exluse)
            {
                ex = exluse;
                this.WriteLog(exluse, "编辑快递单详情出现异常");
            }
        }
        #endregion





    }
}
