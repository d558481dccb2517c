using System;
using DataUtil;
using NetShop.Client.Service;
using NetShopEngine;

namespace NetShop.OperateUtil.CommonService
{
    /// <summary>
    /// Copies products into another shop: as products, or as templates.
    /// </summary>
    public class MoveProductService
    {
        /// <summary>
        /// The product's values as a new, not yet saved product of shop toShopId: no platform id,
        /// no shop categories (those belong to a shop), no shared stock or group. Between
        /// platforms the category becomes the matching one of the new platform, or none.
        /// </summary>
        public Entity TranslateProductEntity(IDbHelper dbHelper, Entity product, int toShopId)
        {
            Entity shop = new Entity("sys_shop", dbHelper).FindByKey(toShopId);
            if (shop == null)
            {
                throw new ArgumentException("目标店铺不存在");
            }
            Entity item = new Entity("sp_item", dbHelper);
            foreach (Field f in product.Fields)
            {
                item[f.FieldName] = f.FieldValue;
            }
            int toSysId = shop.GetInt("sysId");
            if (product.GetInt("sysId") != toSysId)
            {
                int targetSortId;
                new ProductBase().GetEntSysSort(product.GetInt("spSortId"), toSysId, out targetSortId);
                item["spSortId"] = targetSortId;
            }
            item["id"] = null;
            item["shopId"] = toShopId;
            item["sysId"] = toSysId;
            item["state"] = 0;
            item["isDelete"] = 0;
            item["onLineKey"] = null;
            item["shopSortIds"] = null;
            item["shopSortNames"] = null;
            item["kcItemId"] = 0;
            item["parentId"] = 0;
            item["crtDate"] = DateTime.Now;
            item["modifyDate"] = DateTime.Now;
            return item;
        }

        /// <summary>
        /// Copies the product into shop targetShopId with all its parts, inside the caller's
        /// transaction, as a new product recorded for upload: with the description desc and the
        /// target shop's categories categoryIds (ids joined by commas, "0" for none). Returns the
        /// new product's id, 0 when there is no such product.
        /// </summary>
        public int MoveProduct(IDbHelper dbHelper, int productId, int targetShopId, string desc, string categoryIds)
        {
            Entity source = new Entity("sp_item", dbHelper).FindByKey(productId);
            if (source == null)
            {
                return 0;
            }
            Entity item = TranslateProductEntity(dbHelper, source, targetShopId);
            if (!string.IsNullOrEmpty(categoryIds) && categoryIds != "0")
            {
                item["shopSortIds"] = categoryIds;
            }
            int newId = item.Insert();
            ProductBase.CopyItemParts(dbHelper, productId, newId);
            ProductBase.SaveContent(dbHelper, newId, desc);
            new ProductBase().SaveItemOperation(dbHelper, newId, ListOperationEnum.Add);
            return newId;
        }

        /// <summary>
        /// Pastes the product (or template, isTmp) spItemId into shop toShopId with all its parts,
        /// as a template when isPasttoTmp; a pasted product is recorded for upload. False when it
        /// fails, and then nothing is pasted.
        /// </summary>
        public bool PastProduct(int spItemId, int toShopId, bool isTmp, bool isPasttoTmp)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                Entity source = new Entity("sp_item", helper).GetFirstByWhere("id={0} and isTmp={1}", spItemId, isTmp ? 1 : 0);
                if (source == null)
                {
                    helper.Rollback();
                    return false;
                }
                Entity item = TranslateProductEntity(helper, source, toShopId);
                item["isTmp"] = isPasttoTmp ? 1 : 0;
                int newId = item.Insert();
                ProductBase.CopyItemParts(helper, spItemId, newId);
                new ProductBase().SaveItemOperation(helper, newId, ListOperationEnum.Add);
                helper.Commit();
                return true;
            }
            catch (Exception ex)
            {
                helper.Rollback();
                ExceptionLog.WriteLog(ex);
                return false;
            }
        }
    }
}
