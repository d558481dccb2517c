/*
 * Forwards product-detail insert, update and default-value calls unchanged to one
 * ProductDetailService instance created at construction, passing the caller's IDbHelper, isTmp
 * flag, shop-sort dictionary and picture list straight through.
 */
using System.Collections.Generic;
using DataUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Controller
{
    public class ProductDetailController : ProductBaseController
    {
        /// <summary>
        /// Created once in the constructor and shared by every call made on this controller
        /// instance.
        /// </summary>
        private NetShop.Client.Service.ProductDetailService service = null;

        public ProductDetailController()
        {
            service = new Service.ProductDetailService();
        }

        public int Insert(IDbHelper dbHelper, bool isTmp, Entity entity, Dictionary<int, string> dicShopSortIdAndName, List<PictureInfo> lstPictureInfo)
        {
            return service.Insert(dbHelper, isTmp, entity, dicShopSortIdAndName, lstPictureInfo);
        }

        /// <summary>
        /// Same arguments as Insert plus itemIdForKc, which is only passed on; the int result comes
        /// straight from the service.
        /// </summary>
        public int InsertAndCreateKcItem(IDbHelper dbHelper, bool isTmp, string itemIdForKc, Entity entity, Dictionary<int, string> dicShopSortIdAndName, List<PictureInfo> lstPictureInfo)
        {
            return service.InsertAndCreateKcItem(dbHelper, isTmp, itemIdForKc, entity, dicShopSortIdAndName, lstPictureInfo);
        }

        public void Update(IDbHelper dbHelper, bool isTmp, Entity entity, Dictionary<int, string> dicShopSortIdAndName, List<PictureInfo> lstPictureInfo)
        {
            service.Update(dbHelper, isTmp, entity, dicShopSortIdAndName, lstPictureInfo);
        }
        /// <summary>
        /// Unlike the other methods, no IDbHelper is supplied; only the shop id reaches the
        /// service.
        /// </summary>
        public Entity GetDefaultValue(int shopId)
        {
            return service.GetDefaultValue(shopId);
        }
    }
}
