/*
 * Passes order remark loading and saving, and product URL lookups, from the caller to the order
 * services. Results go back through ref parameters, and save failures are logged rather than
 * rethrown.
 */
using System;
using System.Data;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using NetShopEngine;

namespace NetShop.Client.Controller
{
    public class OrderRemarkController : BaseController
    {
        OrderRemarkService service = new OrderRemarkService();
        OrderDetailService orderDetailService = new OrderDetailService();

        public void OnLoad(OrderRemarkDTO dto, ref OrderRemarkDTO newdto, ref DataTable dt)
        {
            newdto = service.GetOrderRemark(dto);
            dt = service.GetOrderProduct(dto);
        }

        /// <summary>
        /// A failed save is stored in ex and logged, and enableSave keeps its incoming value. On
        /// success, enableSave takes the service's result.
        /// </summary>
        public void OnCommmit(OrderRemarkDTO dto,bool isUpload ,ref Exception ex,ref bool enableSave)
        {
            try
            {
                enableSave = service.SaveOrderRemark(dto, isUpload);
            }
            catch (Exception e)
            {
                ex = e;
                ExceptionLog.WriteLog(ex, "保存订单备注信息失败");
            }
        }

        public void GetUrl(int shopId,string productGUID,ref string url)
        {
            url = orderDetailService.Geturl(shopId, productGUID);
        }
    }
}
