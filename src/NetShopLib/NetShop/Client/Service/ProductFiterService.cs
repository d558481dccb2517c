using System.Data;
using DataUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The shops and shop categories that the product filter offers.
    /// </summary>
    public class ProductFiterService : BaseService
    {
        /// <summary>
        /// dt_shop: the user's shops, the local shop included; dt_sort: their categories with the
        /// shop's name.
        /// </summary>
        public void getShopSort(ref DataTable dt_sort, ref DataTable dt_shop)
        {
            dt_shop = GetAllShopInfoContainsLocalShop();
            dt_sort = DbUtil.FindDtBySql(@"select ss.id, ss.shopId, ss.sortName, ss.parentId, s.name as shopName from sys_shopSort ss
                inner join sys_shop s on ss.shopId=s.id where s.isDelete=0 and s.sszgUserName={0} order by ss.shopId, ss.id", UserName);
        }
    }
}
