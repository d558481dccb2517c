/*
 * Supports the delivery-bill print screen with two services: a detail service that reads the goods
 * and bill details, and a print service for print settings, sender addresses and bill edits. Most
 * methods hand results back through ref parameters. The error-reporting ones clear their outputs
 * first, then catch any exception into a ref Exception and usually log it. OnWriteSettings and the
 * goods-list overloads let exceptions through.
 */
using System;
using System.Data;
using System.Collections.Generic;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using NetShop.Client.ViewContract;
namespace NetShop.Client.Controller
{
    public class DeleverBillPrintController : BaseController
    {
        /// <summary>
        /// Supplies the goods lists and bill details.
        /// </summary>
        private LogisiticsBillDetailService detailService;
        /// <summary>
        /// Supplies the print settings, delivery addresses and bill edits.
        /// </summary>
        private LogisiticsBillPrintService service;
        public DeleverBillPrintController()
        {
            detailService = new LogisiticsBillDetailService();
            service = new LogisiticsBillPrintService();
        }


        /// <summary>
        /// The goods are looked up by numeric bill id. dt ends up holding whatever table the
        /// service returns.
        /// </summary>
        public void BindOrderGoodsList(int id, ref DataTable dt)
        {
            dt = new DataTable();
            dt = detailService.GetGoodsByBillId(id);
        }


        /// <summary>
        /// 清单打印使用
        /// </summary>
        /// <param name="orderCode">单据号</param>
        /// <param name="dt">订单详情结果集</param>
        /// <param name="sysId">平台类型</param>
        public void BindOrderGoodsList(string orderCode, ref DataTable dt, int sysId)
        {
            // Looks the goods up by order code within one platform (sysId) and returns them as a
            // DataTable.
            dt = new DataTable();
            dt = detailService.GetGoodsByBillId(orderCode, sysId);
        }

        /// <summary>
        /// Same lookup as the string overload, but it returns DTOs instead of a DataTable.
        /// </summary>
        public void BindOrderGoodsList(string orderCode, ref List<LoginsiticsBillProDTO> list, int sysId)
        {
            list = new List<LoginsiticsBillProDTO>();
            list = detailService.GetGoodsByBillCode(orderCode, sysId);
        }

        /// <summary>
        /// 绑定单据详细信息
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="orderSet"></param>
        /// <param name="ex"></param>
        public void BindData(int billId, ref DataSet orderSet, ref Exception ex)
        {
            // Both outputs are cleared first, so after a failure the caller sees a null orderSet
            // together with a non-null ex.
            ex = null;
            orderSet = null;
            try
            {
                orderSet = detailService.GetBillDetail(billId);
            }
            catch (Exception e)
            {
                ex = e;
                WriteLog(e, "绑定快递单详细信息时出错");
            }
        }

        /// <summary>
        /// 获取当前配置信息
        /// </summary>
        /// <param name="dto">获取的配置信息</param>
        /// <param name="ex">错误信息</param>
        public void OnGetSettings(ref LogisiticsBillPrintSettingDTO dto, ref Exception ex)
        {
            // Unlike the other catching methods, this one does not log a failure; it only reports
            // it through ex.
            ex = null;
            dto = null;
            try
            {
                dto = service.ReadPrintCnt();
            }
            catch (Exception e)
            {
                ex = e;
            }
        }

        /// <summary>
        /// 保存配置信息
        /// </summary>
        /// <param name="dto"></param>
        public void OnWriteSettings(LogisiticsBillPrintSettingDTO dto)
        {
            // No try/catch, so a failed write reaches the caller.
            service.WritePrintCnt(dto);
        }

        /// <summary>
        /// 获取发货地址
        /// </summary>
        /// <param name="deliveryAddressId"></param>
        /// <param name="shopId"></param>
        /// <param name="dtAddress"></param>
        /// <param name="ex"></param>
        public void OnGetDeliveryAddress(string deliveryAddressId, string shopId, ref DataTable dtAddress, ref Exception ex)
        {
            // dtAddress stays null when the lookup throws.
            dtAddress = null;
            ex = null;
            try
            {
                dtAddress = service.GetDeliveryAddress(deliveryAddressId, shopId);
            }
            catch (Exception e)
            {
                ex = e;
                WriteLog(e, "获取模板列表出现异常");
            }
        }


        /// <summary>
        /// ex is assigned only when the edit throws. On success it keeps whatever value the caller
        /// passed in, so callers should reset it first.
        /// </summary>
        public void OnEditLogisticsDetail(LogisiticsBillDetailDTO detaiDTO, ref Exception ex)
        {
            try
            {
                service.EditLogisticsBill(detaiDTO);
            }
            catch (Exception e)
            {
                ex = e;
                WriteLog(e, "编辑快递单详情出现异常");
            }
        }
    }
}
