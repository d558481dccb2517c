/*
 * On load, fetches the shop list from OrderQueryService and passes it to the order-query view; a
 * service failure propagates to the caller.
 */
using System.Data;
using NetShopClientIView;
using NetShopClientService;

namespace NetShopClientPresenter
{
    public class OrderQueryPresenter : BasePresenter
    {
        private IOrderQueryView view;
        private OrderQueryService service;

        public OrderQueryPresenter(IOrderQueryView view)
        {
            this.view = view;
            this.service = new OrderQueryService();
        }

        public void Onload()
        {
            DataTable dt = this.service.GetShopList();
            this.view.AfterOnload(dt);       
        }
    }
}
