/*
 * Supplies the delivery bill print screen with the goods of a bill (by id or by order code), the
 * full bill detail, the stored print settings and a delivery address. The detail, settings and
 * address loads catch exceptions and pass them to the view with a null result; all of them except
 * the settings read also log the exception. The goods lists and the settings write let exceptions
 * propagate.
 */
using System;
using NetShopClientIView;
using NetShopClientDTO;
using NetShopClientService;
using System.Data;

namespace NetShopClientPresenter
{
    public class DeleverBillPrintPresenter : BasePresenter
    {
        private LogisiticsBillDetailService detailService;
        private LogisiticsBillPrintService service;       
        private IDeleverBillPrint view;

        public DeleverBillPrintPresenter(IDeleverBillPrint view)
        {
            this.view = view;
            this.detailService = new LogisiticsBillDetailService();
            this.service = new LogisiticsBillPrintService();
        }

        /// <summary>
        /// Both overloads call GetGoodsByBillId and the same view callback. This one takes a
        /// numeric bill id; the next takes an order code string.
        /// </summary>
        public void BindOrderGoodsList(int id)
        {
            DataTable dt = new DataTable();
            dt = this.detailService.GetGoodsByBillId(id);

            this.view.AfterBindOrderGoodsList(dt);
        }

        public void BindOrderGoodsList(string orderCode)
        {
            DataTable dt = new DataTable();
            dt = this.detailService.GetGoodsByBillId(orderCode);

            this.view.AfterBindOrderGoodsList(dt);
        }

        public void BindData(int billId)
        {
            Exception ex = null;
            DataSet ds = null;
            try
            {
                ds = detailService.GetBillDetail(billId);
            }
            catch (Exception e)
            {
                ex = e;
                base.WriteLog(ex, "绑定快递单详细信息时出错");
            }
            // ds stays null when the lookup throws, so the view gets either data or an exception.
            view.AfterBinding(ds, ex);
        }

        public void OnGetSettings()
        {
            Exception ex = null;
            LogisiticsBillPrintSettingDTO dto = null;
            try
            {
                // A failure here is handed to the view but is not logged.
                dto = this.service.ReadPrintCnt();
            }
            catch (Exception e)
            {
                ex = e;
            }
            this.view.AfterGettingSettings(dto, ex);
        }

        public void OnWriteSettings(LogisiticsBillPrintSettingDTO dto)
        {
            // There is no try block here, so a failure writing the print count reaches the caller.
            this.service.WritePrintCnt(dto);
        }

        public void OnGetDeliveryAddress(string deliveryAddressId,string shopId)
        {
            DataTable dt = null;
            Exception ex = null;
            try
            {
                dt = service.GetDeliveryAddress(deliveryAddressId, shopId);
            }
            catch (Exception e)
            {
                ex = e;
                this.WriteLog(e, "获取模板列表出现异常");
            }
            this.view.AfterGetDeliveryAddress(dt, ex);
        }
        
    }
}
