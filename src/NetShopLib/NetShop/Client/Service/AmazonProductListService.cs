using System;
using System.Collections.Generic;
using System.Data;
using DataUtil;
using NetShop.BLL.Model.Amazon;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShop.OperateUtil.CommonService;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The product list of an Amazon shop: its products with their parent (parentid, for the
    /// variations of a product) and ASIN, deleting and restoring, copies into templates, and the
    /// ASINs and pictures that Amazon gives for them.
    /// </summary>
    public class AmazonProductListService : ProductListService
    {
        private const int AmazonSysId = (int)SysInfoEnum.AMAZON;

        /// <summary>
        /// The rows of the list; a condition given as text (e.g. "id=5") names these columns.
        /// </summary>
        private const string ListRows = @"select * from (select i.id, i.parentId as parentid, i.name, i.code, a.asin, i.price, i.nums, i.state, i.onLineKey,
            i.shopId, i.shopSortIds, i.isTmp, i.isDelete, i.modifyDate from sp_item i left join amazon_sp_item a on a.itemId=i.id) t";

        /// <summary>
        /// The products of the query's shop, node and name, one page, with the query's TotalCount
        /// and PageCount set.
        /// </summary>
        public new DataTable GetPrdInfo(ProductListQuery productListQuery)
        {
            return PlatformProductList.FindRows(ListRows, productListQuery);
        }

        /// <summary>
        /// The rows that the condition selects, one page of them when isPage.
        /// </summary>
        public DataTable GetPrdDataBySql(string where, ProductListQuery productListQuery, bool isPage)
        {
            return PlatformProductList.FindRows(ListRows, where, new object[0], productListQuery, isPage);
        }

        /// <summary>
        /// The chosen products by id, each with the url of its page on Amazon ("" before it is
        /// uploaded).
        /// </summary>
        public new Dictionary<int, EntityCustom> GetSelectedPrdInfo(List<int> lstPrdIds, int sysId)
        {
            return PlatformProductList.FindSelected(ListRows, lstPrdIds, sysId, this);
        }

        /// <summary>
        /// Deletes a published product for good: from Amazon, then here with all its parts.
        /// </summary>
        public new bool DeleteItemListOver(int itemId)
        {
            return PlatformProductList.DeletePublished(itemId, this);
        }

        /// <summary>
        /// Copies the product (isTmp: the template) itemId with all its parts into shop shopId, as a
        /// template when isToTmp. Throws when it fails; then nothing is copied.
        /// </summary>
        public void CopyProToTmp(int itemId, int shopId, bool isTmp, bool isToTmp)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                Entity source = new Entity("sp_item", helper).GetFirstByWhere("id={0} and isTmp={1}", itemId, isTmp ? 1 : 0);
                if (source == null)
                {
                    throw new ArgumentException("要复制的商品不存在");
                }
                Entity copy = new MoveProductService().TranslateProductEntity(helper, source, shopId);
                copy["isTmp"] = isToTmp ? 1 : 0;
                int newId = copy.Insert();
                CopyItemParts(helper, itemId, newId);
                SaveItemOperation(helper, newId, ListOperationEnum.Add);
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }

        /// <summary>
        /// The user's Amazon product of that seller SKU (code), null when there is none.
        /// </summary>
        public Entity GetEntBySKU(string skuStr)
        {
            return new Entity("sp_item").GetFirstByWhere("code={0} and sysId={1} and isTmp=0 and isDelete=0 and sszgUserName={2} order by id", skuStr, AmazonSysId, UserName);
        }

        /// <summary>
        /// Keeps the url of the product's picture on Amazon.
        /// </summary>
        public void SaveSpPic(int itemId, string url)
        {
            Entity part = new Entity(AmazonItemParts.Item);
            part["picUrl"] = url;
            AmazonItemParts.Save(DbHelperFactory.GetDbHelper(), AmazonItemParts.Item, itemId, part);
        }

        /// <summary>
        /// The shop's products that have a seller SKU (code), whose ASIN Amazon can give.
        /// </summary>
        public IList<Entity> GetEntSpItemList(int shopId)
        {
            return new Entity("sp_item").FindByWhere("shopId={0} and isTmp=0 and isDelete=0 and ifnull(code,'')<>'' order by id", shopId);
        }

        /// <summary>
        /// Gives the shop's products of each SKU (code) the ASIN that Amazon holds for it.
        /// </summary>
        public void UpdataASIN(Dictionary<string, string> dicCodeAndASIN, int shopId)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                foreach (KeyValuePair<string, string> pair in dicCodeAndASIN)
                {
                    foreach (Entity item in new Entity("sp_item", helper).FindByWhere("shopId={0} and code={1} and isTmp=0", shopId, pair.Key))
                    {
                        Entity part = new Entity(AmazonItemParts.Item);
                        part["asin"] = pair.Value;
                        AmazonItemParts.Save(helper, AmazonItemParts.Item, item.GetInt("id"), part);
                    }
                }
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }
    }
}
