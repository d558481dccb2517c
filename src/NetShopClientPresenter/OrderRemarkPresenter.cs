/*
 * Loads and saves an order's remark. Loading fetches the remark and the order's product rows and
 * passes both to AfterLoad. Saving catches and logs failures and reports through AfterCommit.
 * Product URLs are resolved through an OrderDetailService, the same service OrderDetailPresenter
 * uses.
 */
using System;
using NetShopClientService;
using NetShopClientIView;
using NetShopClientDTO;
using DataUtil;
using System.Data;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 订单备注Presenter
    /// </summary>
    public class OrderRemarkPresenter : BasePresenter
    {
        private IOrderRemarkView view;
        private OrderRemarkDTO newdto;
        private OrderRemarkService service = new OrderRemarkService();
        private OrderDetailService orderDetailService = new OrderDetailService();
        /// <summary>
        /// 构造函数，初始化订单备注信息
        /// </summary>
        /// <param name="view"></param>
        public OrderRemarkPresenter(IOrderRemarkView view)
        {
            this.view = view;
        }

        /// <summary>
        /// 加载订单备注窗体
        /// </summary>
        /// <param name="dto"></param>
        public void OnLoad(OrderRemarkDTO dto)
        {
            // Load has no exception handling: a service failure propagates and AfterLoad is not
            // called. The loaded remark is also kept in newdto.
            newdto = service.GetOrderRemark(dto);
            DataTable dt = service.GetOrderProduct(dto);
            view.AfterLoad(newdto, dt);
        }

        /// <summary>
        /// 保存订单备注
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="isUpload"></param>
        public void OnCommmit(OrderRemarkDTO dto, bool isUpload)
        {
            bool suc = true;
            Exception ex = null;
            try
            {
                suc = service.SaveOrderRemark(dto, isUpload);
            }
            catch (Exception exc)
            {
                ex = exc;
                WriteLog(ex, "保存订单备注信息失败");
            }
            // On a caught exception suc keeps its initial true, so the view must check the
            // exception first.
            view.AfterCommit(ex, suc);
        }
        /// <summary>
        /// 获取产品的网址信息
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="productGUID"></param>
        public void GetUrl(int shopId, string productGUID)
        {
            string url = orderDetailService.Geturl(shopId, productGUID);
            view.AfterGetUrl(url);
        }
    }
}
