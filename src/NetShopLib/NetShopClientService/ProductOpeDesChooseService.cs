using System;
using System.Collections.Generic;
using System.Linq;
using DataUtil;
using NetShop.Client.Service;
using NetShop.OperateUtil;
using NetShop.OperateUtil.CommonService;

namespace NetShopClientService
{
    /// <summary>
    /// Moves or copies a product into another category (a shop category, sys_shopSort), inside
    /// the caller's transaction. The product's first shop category is its category in the tree.
    /// </summary>
    public class ProductOpeDesChooseService : BaseService
    {
        /// <summary>
        /// Moves the product out of category oldShopSortId into desSortId (named shopSortPath) of
        /// shop shopId; isProductTpl tells whether it is a template there. A product of another shop
        /// leaves that shop's categories behind.
        /// </summary>
        public void MoveProduct(IDbHelper db, Entity en, int desSortId, int isProductTpl, int shopId, int oldShopSortId, string shopSortPath)
        {
            Entity item = FindItem(db, en);
            Entity shop = new Entity("sys_shop", db).FindByKey(shopId);
            if (shop == null)
            {
                throw new ArgumentException("目标店铺不存在");
            }
            bool sameShop = item.GetInt("shopId") == shopId;
            List<string> ids = ((sameShop ? item.GetString("shopSortIds") : null) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            List<string> names = ((sameShop ? item.GetString("shopSortNames") : null) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            foreach (int sortId in new[] { oldShopSortId, desSortId })
            {
                int i = ids.IndexOf(sortId.ToString());
                if (i >= 0)
                {
                    ids.RemoveAt(i);
                    if (i < names.Count)
                    {
                        names.RemoveAt(i);
                    }
                }
            }
            if (desSortId > 0)
            {
                ids.Insert(0, desSortId.ToString());
                names.Insert(0, shopSortPath);
            }
            item["shopSortIds"] = ids.Count > 0 ? string.Join(",", ids) : null;
            item["shopSortNames"] = ids.Count > 0 ? string.Join(",", names) : null;
            item["shopId"] = shopId;
            item["sysId"] = shop.GetInt("sysId");
            item["isTmp"] = isProductTpl;
            item["modifyDate"] = DateTime.Now;
            item.UpdateByKey();
            new ProductBase().SaveItemOperation(db, item.GetInt("id"), ListOperationEnum.Edit);
        }

        /// <summary>
        /// Copies the product with its parts into category desLocalSortId (0: no category, in the
        /// product's own shop); isProductTpl tells whether the copy is a template.
        /// </summary>
        public void CopyProduct(IDbHelper db, Entity en, int desLocalSortId, int isProductTpl)
        {
            Entity item = FindItem(db, en);
            Entity sort = null;
            if (desLocalSortId > 0)
            {
                sort = new Entity("sys_shopSort", db).FindByKey(desLocalSortId);
                if (sort == null)
                {
                    throw new ArgumentException("目标分类不存在");
                }
            }
            Entity copy = new MoveProductService().TranslateProductEntity(db, item, sort != null ? sort.GetInt("shopId") : item.GetInt("shopId"));
            if (sort != null)
            {
                copy["shopSortIds"] = desLocalSortId.ToString();
                copy["shopSortNames"] = sort.GetString("sortName");
            }
            copy["isTmp"] = isProductTpl;
            int newId = copy.Insert();
            ProductBase.CopyItemParts(db, item.GetInt("id"), newId);
            new ProductBase().SaveItemOperation(db, newId, ListOperationEnum.Add);
        }

        private static Entity FindItem(IDbHelper db, Entity en)
        {
            Entity item = new Entity("sp_item", db).FindByKey(en.GetInt("id"));
            if (item == null)
            {
                throw new ArgumentException("商品不存在");
            }
            return item;
        }
    }
}
