/*
 * Creates a ChooseShopSortService when constructed and keeps it in a private field; the class
 * declares no other members.
 */
using NetShop.Client.DTO;
using NetShop.Client.Service;

using DataUtil;
using NetShopEngine;

namespace NetShop.Client.Controller
{
    public class ChooseShopSortController : BaseController
    {
        private ChooseShopSortService service;
        public ChooseShopSortController()
        {
            service = new ChooseShopSortService();
        }
    }
}
