/*
 * Returns the shop list from an OrderQueryService that is created once in the constructor and
 * reused by every Onload call.
 */
using System.Collections.Generic;
using DataUtil;
using NetShop.Client.Service.Trade;

namespace NetShop.Client.Controller
{
    public class OrderQueryController : BaseController
    {
        private OrderQueryService service;

        public OrderQueryController()
        {
            service = new OrderQueryService();
        }

        public IList<Entity> Onload()
        {
             
            return service.GetShopList();
        }
    }
}
