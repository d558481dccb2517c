/*
 * Forwards a shop id to the service and returns its list of entities unchanged.
 */
using System.Collections.Generic;

using NetShop.Client.DTO.QQBuy;
using DataUtil;
using NetShop.Client.Service;
namespace NetShop.Client.Controller
{
    /// <summary>
    /// QQ网购店铺分类控制层
    /// </summary>
    public class QQBuyChooseShopSortController:BaseController
    {
        private QQBuyChooseShopSortService service;
        public QQBuyChooseShopSortController() {
            service = new QQBuyChooseShopSortService();
        }

        public IList<Entity> GetQQPrecedenceList(int shopId)
        {
            return service.GetQQPrecedenceList(shopId);
        }
    }
}
