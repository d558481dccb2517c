using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShop.Client.Service;
using NetShop.Client.View.ShopCopy;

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
            return MoveProduct(dbHelper, productId, targetShopId, desc, categoryIds, 0, null);
        }

        /// <summary>
        /// The same, the copy taking the platform category toSysSortId when it is given (else the
        /// matching one of its platform). Without a helper the copy is one transaction of its own.
        /// The Amazon information is passed on as it is: none of it is kept.
        /// </summary>
        public int MoveProduct(IDbHelper dbHelper, int productId, int targetShopId, string desc, string categoryIds, int toSysSortId, TransSellProToAmazonInfo transSellProToAmazonInfo)
        {
            if (dbHelper == null)
            {
                IDbHelper helper = DbHelperFactory.GetDbHelper();
                helper.BeginTransaction();
                try
                {
                    int id = MoveProduct(helper, productId, targetShopId, desc, categoryIds, toSysSortId, transSellProToAmazonInfo);
                    helper.Commit();
                    return id;
                }
                catch
                {
                    helper.Rollback();
                    throw;
                }
            }
            Entity source = new Entity("sp_item", dbHelper).FindByKey(productId);
            if (source == null)
            {
                return 0;
            }
            Entity item = TranslateProductEntity(dbHelper, source, targetShopId);
            if (!string.IsNullOrEmpty(categoryIds) && categoryIds != "0")
            {
                item["shopSortIds"] = categoryIds;
                item["shopSortNames"] = string.Join(",", categoryIds.Split(',').Select(id =>
                    DbUtil.GetStringBySql("select sortName from sys_shopSort where id={0}", DataConvert.ToInt(id))));
            }
            if (toSysSortId > 0)
            {
                item["spSortId"] = toSysSortId;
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
            return BaseService.TryInTransaction(helper =>
            {
                Entity source = new Entity("sp_item", helper).GetFirstByWhere("id={0} and isTmp={1}", spItemId, isTmp ? 1 : 0);
                if (source == null)
                {
                    return false;
                }
                Entity item = TranslateProductEntity(helper, source, toShopId);
                item["isTmp"] = isPasttoTmp ? 1 : 0;
                int newId = item.Insert();
                ProductBase.CopyItemParts(helper, spItemId, newId);
                new ProductBase().SaveItemOperation(helper, newId, ListOperationEnum.Add);
                return true;
            });
        }

        #region products and categories of the shops
        /// <summary>
        /// The shop's categories (sys_shopSort): id, sortName, parentId.
        /// </summary>
        public DataTable GetShopCatagoryByShop(Entity shop)
        {
            return DbUtil.FindDtBySql("select id, sortName, parentId from sys_shopSort where shopId={0} order by id", shop == null ? 0 : shop.GetInt("id"));
        }

        /// <summary>
        /// The shop's products (not templates, not in the recycle bin) with their categories.
        /// </summary>
        public DataTable GetSourceProduct(Entity shop)
        {
            return DbUtil.FindDtBySql("select id, name, code, spSortId, shopSortIds, shopSortNames from sp_item where shopId={0} and isTmp=0 and isDelete=0 order by id",
                shop == null ? 0 : shop.GetInt("id"));
        }

        /// <summary>
        /// The chosen products of the shop, as GetSourceProduct gives them.
        /// </summary>
        public DataTable GetProductsByIds(int shopId, List<int> lstSelectedPrdIds)
        {
            List<object> args = new List<object> { shopId };
            return DbUtil.FindDtBySql("select id, name, code, spSortId, shopSortIds, shopSortNames from sp_item where shopId={0} and isTmp=0 and isDelete=0 and id in ("
                + UploadTaskService.InMarks(lstSelectedPrdIds, args) + ") order by id", args.ToArray());
        }

        /// <summary>
        /// The products of shop fromShopId that shop toShopId has already (a product of the same
        /// name): id, the source product, and targetId, the target shop's.
        /// </summary>
        public DataTable FindItemIdIfTargetShopHave(int fromShopId, int toShopId)
        {
            return DbUtil.FindDtBySql(@"select s.id, min(t.id) as targetId from sp_item s inner join sp_item t on t.name=s.name and t.shopId={1} and t.isTmp=0 and t.isDelete=0
                where s.shopId={0} and s.isTmp=0 and s.isDelete=0 group by s.id order by s.id", fromShopId, toShopId);
        }

        public string GetMoveProductName(int productId)
        {
            return DbUtil.GetStringBySql("select name from sp_item where id={0}", productId);
        }

        /// <summary>
        /// The product's description, "" when it has none.
        /// </summary>
        public string GetMoveProductDesc(int productId)
        {
            return new ProductBase().GetContent(false, productId);
        }

        /// <summary>
        /// The category of platform toSysId that the product prdId takes there (0 when none
        /// matches) and its name, kept by product in dicPrdIdAndToSysSortId and
        /// dicPrdIdAndSortName. The matches already found (source category to target category,
        /// target category to name) are kept in the first two maps and used again.
        /// </summary>
        public void TranseferSort(int fromSysId, int toSysId, int prdId, ref Dictionary<int, int> dicThisSortIdAndToSysSortId, ref Dictionary<int, string> dicSortIdAndSortName,
            ref Dictionary<int, int> dicPrdIdAndToSysSortId, ref Dictionary<int, string> dicPrdIdAndSortName)
        {
            int sortId = new ProductBase().GetSortId(false, prdId, fromSysId);
            if (!dicThisSortIdAndToSysSortId.ContainsKey(sortId))
            {
                int toSortId = sortId;
                if (fromSysId != toSysId)
                {
                    new ProductBase().GetEntSysSort(sortId, toSysId, out toSortId);
                }
                dicThisSortIdAndToSysSortId[sortId] = toSortId;
                dicSortIdAndSortName[toSortId] = DbUtil.GetStringBySql("select name from sys_sysSort where id={0}", toSortId) ?? "";
            }
            int target = dicThisSortIdAndToSysSortId[sortId];
            dicPrdIdAndToSysSortId[prdId] = target;
            dicPrdIdAndSortName[prdId] = dicSortIdAndSortName[target];
        }
        #endregion

        #region sell properties and Amazon themes
        /// <summary>
        /// The sell properties of the category (sys_sysProperty, isSellPro): name and id.
        /// </summary>
        public Dictionary<string, int> GetDicSellProNameAndProId(int sortId)
        {
            return NameAndId(DbUtil.FindDtBySql("select name, id from sys_sysProperty where sortId={0} and isSellPro=1 order by id", sortId));
        }

        /// <summary>
        /// The stock properties of a Paipai product (its own sell properties): name and property id.
        /// </summary>
        public Dictionary<string, int> GetDicSellProNameAndProIdOfPaipai(int prdId)
        {
            return NameAndId(DbUtil.FindDtBySql("select name, propertyId as id from sp_property where itemId={0} and isSellPro=1 order by id", prdId));
        }

        private static Dictionary<string, int> NameAndId(DataTable dt)
        {
            Dictionary<string, int> dic = new Dictionary<string, int>();
            foreach (DataRow row in dt.Rows)
            {
                string name = DataConvert.ToString(row["name"]);
                if (!dic.ContainsKey(name))
                {
                    dic.Add(name, DataConvert.ToInt(row["id"]));
                }
            }
            return dic;
        }

        /// <summary>
        /// How many variation themes the Amazon category offers.
        /// </summary>
        public int GetThemeCount(int sortId)
        {
            return GetThemeValues(sortId).Rows.Count;
        }

        /// <summary>
        /// The variation themes of an Amazon category: the values (id, name, value) of its property
        /// VariationTheme.
        /// </summary>
        public DataTable GetThemeValues(int sortId)
        {
            return DbUtil.FindDtBySql(@"select v.id, v.name, v.value from sys_sysPropertyValue v inner join sys_sysProperty p on p.id=v.propertyId
                where p.sysId=5 and p.sortId={0} and p.keys='VariationTheme' order by v.id", sortId);
        }

        /// <summary>
        /// The properties a variation theme (a value of VariationTheme) opens: id, name, keys.
        /// </summary>
        public DataTable GetThemeProperties(int proValueId)
        {
            return DbUtil.FindDtBySql(@"select c.id, c.name, c.keys from sys_sysProperty c inner join sys_sysPropertyValue v on v.propertyId=c.parentId and v.value=c.parentPropertyValue
                where v.id={0} order by c.id", proValueId);
        }
        #endregion
    }
}
