using DataUtil;

namespace NetShopEngine
{
    public static class ShopGetter
    {
        /// <summary>
        /// The shop's row (sys_shop), null when there is none.
        /// </summary>
        public static Entity GetShopById(int shopId)
        {
            return new Entity("sys_shop").FindByKey(shopId);
        }
    }
}
