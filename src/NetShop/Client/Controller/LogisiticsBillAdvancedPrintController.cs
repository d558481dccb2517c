/*
 * Controller for the advanced logistics bill print screen. It combines three services: bill
 * printing, bill detail and logistics templates. Methods that take ref results catch and log
 * failures and return the exception through ex. The methods from LableGetShow onward return
 * service results directly and let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DataUtil;
using NetShop.Client.Service;
using NetShop.Client.DTO;


namespace NetShop.Client.Controller
{
    public class LogisiticsBillAdvancedPrintController : BaseController
    {
        private LogisiticsBillPrintService service;
        private LogisiticsBillDetailService detailService;
        private LogisticsTemplateService Tmpservice;
        public LogisiticsBillAdvancedPrintController()
        {
            service = new LogisiticsBillPrintService();
            detailService = new LogisiticsBillDetailService();
            Tmpservice = new LogisticsTemplateService();
        }

        public void OnGetLogisticsTemplate(string shipCompanyTempleteName, ref DataSet ds, ref Exception ex)
        {
            try
            {
                // The dataset is assigned only when the call succeeds; on failure ds keeps what
                // the caller passed and the exception is logged and returned in ex.
                ds = service.GetLogisticsTemplate(shipCompanyTempleteName);
            }
            catch (Exception ers)
            {
                ex = ers;
                WriteLog(ers, "获取快递单模板信息出错");
            }
        }

        public void OnEditLogisticsDetail(LogisiticsBillDetailDTO detaiDTO, ref Exception ex)
        {
            try
            {
                // Nothing is returned on success, so the caller can tell success only by ex being
                // left unchanged.
                service.EditLogisticsBill(detaiDTO);
            }
            catch (Exception ers)
            {
                ex = ers;
                WriteLog(ers, "编辑快递单详情出现异常");
            }
        }

        public void OnBindData(int billId, ref Entity ent, ref Exception ex)
        {
            try
            {
                // The bill is looked up by id through the detail service, not the print service.
                ent = detailService.GetSingleRowBillEntityById(billId);
            }
            catch (Exception ers)
            {
                ex = ers;
                WriteLog(ers, "绑定快递单详细信息时出错");
            }
        }

        public void OnGetLgstTmpDTO(ref List<LogisticsTemplateDTO> lgstTmpDTO, ref Exception ex)
        {
            try
            {
                // The template list is requested with the flag true; on failure lgstTmpDTO keeps
                // its previous value.
                lgstTmpDTO = Tmpservice.GetLgstTmpDTO(true);
            }
            catch (Exception ers)
            {
                ex = ers;
                WriteLog(ers, "获取模板列表出现异常");
            }

        }

        public void OnGetDeliveryAddress(string deliveryAddressId, string shopId, ref DataTable dtAddress, ref Exception ex)
        {
            try
            {
                // Both ids are passed to the print service as strings, without conversion.
                dtAddress = service.GetDeliveryAddress(deliveryAddressId, shopId);
            }
            catch (Exception ers)
            {
                ex = ers;
                WriteLog(ers, "获取模板列表出现异常");
            }
        }

        public LoginsiticsLabelShowDTO LableGetShow(int shipTemplateId)
        {
            return service.LableGetShow(shipTemplateId);
        }

        public int GetShipCompanyIdByOrderId(int orderId)
        {
            return service.GetShipCompanyIdByOrderId(orderId);
        }

        /// <summary>
        /// 快递单模板入口
        /// </summary>
        public DataTable GetTemplateStaticInfos(int shipTemplateId)
        {
            return service.GetTemplateStaticInfos(shipTemplateId);
        }

    }
}
