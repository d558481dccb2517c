using System.Data;
using DataUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The lists of the product download form: the shop's categories, the product states of the
    /// platform and the shop-window recommendation.
    /// </summary>
    public class DownloadProductService : BaseService
    {
        public DataTable GetShopCategoryByShopId(int shopId)
        {
            return DbUtil.FindDtBySql("select id, sortName from sys_shopSort where shopId={0} order by id", shopId);
        }

        public DataTable GetProductStatusBySysId(int sysId)
        {
            return GetDtValueAndNameOfSysEnum(sysId, "bbzt");
        }

        public DataTable GetRecommend()
        {
            return GetDtValueAndNameOfSysEnum(0, "tjbb");
        }
    }
}
