/*
 * Exposes product detail reads and writes by forwarding to a ProductDetailService created in the
 * constructor, while inheriting the lookups and page helpers of ProductBaseController. Insert,
 * InsertAndCreateKcItem and Update take the caller's IDbHelper and isTmp flag. They pass these,
 * with the entity, shop category map and picture list, unchanged to the service.
 */
using System.Collections.Generic;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.Client.Service;
using NetShop.OperateUtil;
namespace NetShop.Client.Controller
{
    public class PinjuProductDetailController : ProductBaseController
    {
        /// <summary>
        /// This is separate from the base class's own private service; base() builds that one
        /// before this constructor builds this field.
        /// </summary>
        private ProductDetailService service;

        public PinjuProductDetailController()
            : base()
        {
            service = new ProductDetailService();
        }

        #region 初始化页面

        /// <summary>
        /// 读取数据库初始化页面
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public Entity GetDefaultValue(int shopId)
        {
            return service.GetDefaultValue(shopId);
        }

        #endregion

        #region 插入

        /// <summary>
        /// 插入产品
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="dicShopSortIdAndName"></param>
        /// <param name="lstPictureInfo">产品图片列表</param>
        /// <returns></returns>
        public int Insert(IDbHelper dbHelper, bool isTmp, Entity entity, Dictionary<int, string> dicShopSortIdAndName,
            List<PictureInfo> lstPictureInfo)
        {
            // Returns the service's integer result unchanged; no arguments are checked here.
            return service.Insert(dbHelper, isTmp, entity, dicShopSortIdAndName, lstPictureInfo);
        }

        /// <summary>
        /// 插入并生成跨仓数据
        /// </summary>
        /// <param name="dbHelper"></param>
        /// <param name="entity"></param>
        /// <param name="dicShopSortIdAndName"></param>
        /// <param name="lstPictureInfo"></param>
        /// <returns></returns>
        public int InsertAndCreateKcItem(IDbHelper dbHelper, bool isTmp, string itemIdForKc, Entity entity, Dictionary<int, string> dicShopSortIdAndName,
            List<PictureInfo> lstPictureInfo)
        {
            // Takes the same arguments as Insert plus itemIdForKc, which is only passed on.
            return service.InsertAndCreateKcItem(dbHelper, isTmp, itemIdForKc, entity, dicShopSortIdAndName, lstPictureInfo);
        }
        #endregion

        #region 更新

        public void Update(IDbHelper dbHelper, bool isTmp, Entity entity, Dictionary<int, string> dicShopSortIdAndName,
            List<PictureInfo> lstPictureInfo)
        {
            // Runs through the IDbHelper the caller supplies, like the two insert methods.
            service.Update(dbHelper, isTmp, entity, dicShopSortIdAndName, lstPictureInfo);
        }

        #endregion
    }
}
