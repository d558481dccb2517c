/*
 * Presenter for the advanced logistics-bill print view, backed by four services: print (templates,
 * edits, delivery address), detail (bill lookup), template list and bill creation. Each public
 * method makes one service call inside a try, logs any exception with WriteLog and then calls
 * exactly one view callback with the result. Failures do not propagate to the caller.
 * OnAddNewLogisticsBill reports a failure through its bill id string; every other method passes
 * the view a null or default result plus the exception.
 */
using System;
using System.Collections.Generic;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientService;
using System.Data;
using DataUtil;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 说明:用来表示物流单的打印Presenter
    /// </summary>
    public class LogisiticsBillAdvancedPrintPresenter : BasePresenter
    {
        /// <summary>
        /// 声明桌面快递单打印的服务
        /// </summary>
        LogisiticsBillPrintService service;

        /// <summary>
        /// 声明物流单详细信息的服务
        /// </summary>
        LogisiticsBillDetailService detailService;

        /// <summary>
        /// 声明物流单模板管理的服务
        /// </summary>
        LogisticsTemplateService Tmpservice;

        /// <summary>
        /// 声明添加物流单的服务
        /// </summary>
        LogisticsBillAddService addService = new LogisticsBillAddService();

        /// <summary>
        /// 声明接口
        /// </summary>
        ILogisticsBillAdvancedPrintView view;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="view">接口</param>
        public LogisiticsBillAdvancedPrintPresenter(ILogisticsBillAdvancedPrintView view)
        {
            // addService is created at its declaration, while the other three services are created
            // here.
            this.view = view;
            this.service = new LogisiticsBillPrintService();
            this.detailService = new LogisiticsBillDetailService();
            this.Tmpservice = new LogisticsTemplateService();
        }


        /// <summary>
        /// 加载快递单模板
        /// </summary>
        /// <param name="shipCompanyTempleteName">快递公司模板名称</param>
        public void OnGetLogisticsTemplate(string shipCompanyTempleteName)
        {
            Exception ex = null;
            // ds stays null if loading the template throws, so the view then receives null and the
            // exception.
            DataSet ds = null;
            try {
                ds = this.service.GetLogisticsTemplate(shipCompanyTempleteName);
            } catch (Exception exs) {
                ex = exs;
                WriteLog(exs, "获取快递单模板信息出错");
            }
            this.view.AfterGetLogisticsTemplate(ds, ex);
        }

        /// <summary>
        /// 添加物流单
        /// </summary>
        /// <param name="billDetailDTO">物流单实体类</param>
        public void OnAddNewLogisticsBill(LogisiticsBillDetailDTO billDetailDTO)
        {
            // The service fills billId and type through ref. If creation throws, billId is
            // overwritten with the exception message and type stays 0, and the view gets no
            // separate exception object.
            string billId = null;
            int type = 0;
            try {
                this.addService.AddNewLogisticsBill(billDetailDTO, ref billId, ref type);
            } catch (Exception exs) {
                billId = exs.Message;
                WriteLog(exs,"新建快递单时出错");
            }
            this.view.AfterAddNewLogisticsBill(billId,type);
        }


        /// <summary>
        /// 编辑物流单
        /// </summary>
        /// <param name="detaiDTO">编辑后的物流单</param>
        public void OnEditLogisticsDetail(LogisiticsBillDetailDTO detaiDTO)
        {
            Exception ex=null;
          
            try
            {
                this.service.EditLogisticsBill(detaiDTO);
                
            }
            catch (Exception exs)
            {
                ex = exs;
                WriteLog(exs, "编辑快递单详情出现异常");

            }
            // ex stays null on success, so this argument is the only success signal the view
            // receives.
            this.view.AfterEditLogisticsDetail(ex);

        }

        /// <summary>
        /// Loads one bill row by id through the detail service; et stays null if the lookup throws.
        /// </summary>
        public void OnBindData(int billId) {
            Exception ex = null;
            Entity et = null;
            try
            {
             et = this.detailService.GetSingleRowBillEntityById(billId);
              
            }
            catch (Exception exs)
            {
                ex = exs;
                WriteLog(exs, "绑定快递单详细信息时出错");

            }
            this.view.AfterBindData(et, ex);
        }


        public void OnGetLgstTmpDTO() {
            // The list starts empty and is replaced by the service result on success; on failure
            // the view gets the empty list and the exception.
            List<LogisticsTemplateDTO> lgstTmpDTOList = new List<LogisticsTemplateDTO>();
            Exception ex = null;
            try
            {
                lgstTmpDTOList = Tmpservice.GetLgstTmpDTO();
            }
            catch (Exception exs)
            {
                ex = exs;
                WriteLog(exs, "获取模板列表出现异常");

            }
            this.view.AfterLoadTmp(lgstTmpDTOList, ex);
        }


        /// <summary>
        /// Looks up a delivery address by address id and shop id; dt stays null when the query
        /// throws.
        /// </summary>
        public void OnGetDeliveryAddress(string deliveryAddressId,string shopId)
        {
            DataTable dt = null;
            Exception ex = null;
            try
            {
                dt = service.GetDeliveryAddress(deliveryAddressId, shopId);
            }
            catch (Exception exs)
            {
                ex = exs;
                WriteLog(exs, "获取模板列表出现异常");

            }
            this.view.AfterGetDeliveryAddress(dt, ex);
        }
    }

}
