/*
 * Exposes the Amazon category tree to the UI in three ways: children of a parent id, a keyword
 * search, and a single lookup by sortId. Every call goes to one service instance created in the
 * constructor. Results pass through unchanged and exceptions are not caught.
 */
using NetShop.Client.Service;
using System.Collections.Generic;
using DataUtil;

namespace NetShop.Client.Controller
{
    public class AmazonProductCatalogController : BaseController
    {
        //Amazon商品属性
        AmazonProductCatalogService AmazonProductCatalogService;

        /// <summary>
        /// Amazon商品分类
        /// </summary>
        public AmazonProductCatalogController()
        {
            // The field has the same name as its type. Inside the methods, that name binds to this
            // instance for instance members and to the type for static ones.
            AmazonProductCatalogService = new AmazonProductCatalogService();
        }
        /// <summary>
        /// 获取Amazon商品Catalog
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public IList<Entity> GetAmazonCatalog(int parentId)
        {
            // Returns the service's list for parentId unchanged, so an empty list or a null
            // reaches the caller as is.
            return AmazonProductCatalogService.GetAmazonCatalog(parentId);
        }
        /// <summary>
        /// 关键字查找Amazon商品Catalog
        /// </summary>
        /// <param name="catalogName">指定的关键字</param>
        /// <returns></returns>
        public IList<EntityCustom> SearchAmazonCatalogByName(string catalogName)
        {
            // Unlike the other two lookups, this one yields EntityCustom items.
            return AmazonProductCatalogService.SearchAmazonCatalogByName(catalogName);
        }

        /// <summary>
        /// 根据sortId获取Amazon商品分类
        /// </summary>
        /// <param name="sortId"></param>
        /// <returns></returns>
        public Entity GetAmazonCatalogBySortId(int sortId)
        {
            // The service result is returned without a null check, so a missing sortId shows up
            // however the service reports it.
            return AmazonProductCatalogService.GetAmazonCatalogBySortId(sortId);
        }
    }
}
