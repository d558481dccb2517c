/*
 * Loads an order's price data and product rows through EditOrderPriceService and saves the edits,
 * reporting results and errors to IEditOrderPriceView.
 */
using System;
using NetShopClientIView;
using NetShopClientService;
using System.Data;
using CommonUtil;
using NetShopClientDTO;

namespace NetShopClientPresenter
{
    public class EditOrderPricePresenter:BasePresenter
    {
        private IEditOrderPriceView view;
        private EditOrderPriceDTO newdto = new EditOrderPriceDTO();
        private EditOrderPriceService service = new EditOrderPriceService();
      

        public EditOrderPricePresenter(IEditOrderPriceView view)
        {
            this.view = view;
        }


        public void OnLoad(EditOrderPriceDTO dto)
        {
            // Not caught: load errors reach the caller.
            newdto = service.GetOrderPrice(dto);
            DataTable dt= service.GetOrderProduct(dto); 
            view.AfterLoad(newdto, dt);
        }

        public void OnCommmit(EditOrderPriceDTO dto, DataTable dt, bool isUpload)
        {
            // ok starts true, so after a failure the view gets ok = true with a non-null exception
            // and must check the exception first.
            bool ok = true;
            Exception ex = null;
            try
            {
                ok = this.service.SaveOrderPrice(dto, dt, isUpload);
            }
            catch (Exception exc)
            {
                ex = exc;
                this.WriteLog(ex, "保存修改价格信息失败");
            }
            view.AfterCommit(ex, ok);
        }
    }
}
