using System.Collections.Generic;
using DataUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The shop categories a QQ buy product can be put in.
    /// </summary>
    public class QQBuyChooseShopSortService : BaseService
    {
        /// <summary>
        /// The shop's categories (sys_shopSort), in the order they stand in the shop: the parents
        /// first, each level by id.
        /// </summary>
        public IList<Entity> GetQQPrecedenceList(int shopId)
        {
            return new Entity("sys_shopSort").FindByWhere("shopId={0} order by parentId, id", shopId);
        }
    }
}
