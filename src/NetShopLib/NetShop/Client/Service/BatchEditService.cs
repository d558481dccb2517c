using System;
using System.Collections.Generic;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Loads the chosen products for a batch edit and saves one product's change at a time. Each
    /// saved change of a product is recorded for the sync.
    /// </summary>
    public class BatchEditService : ProductBase
    {
        /// <summary>
        /// The chosen products of platform sysId, each with what the edit type changes: name
        /// (Title), price (Price, followed by one row per sell property: skuId, sellProInfos as name,
        /// price), nums and kcItemId (Nums), content (Description), afterSaleId (AfterSale), or
        /// shopId, sysId and spSortId (PrdProperty).
        /// </summary>
        public IList<EntityCustom> GetBatchEditInfo(List<int> lstPrdIds, int sysId, BatchEditTypeEnum batchEditType)
        {
            string where = " where i.id in (" + IdList(lstPrdIds) + ") and i.sysId={0}";
            string sql;
            switch (batchEditType)
            {
                case BatchEditTypeEnum.Price:
                    sql = "select i.id, 0 as skuId, i.name, i.price from sp_item i" + where
                        + " union all select i.id, s.id as skuId, s.sellProInfos as name, s.price from sp_sellProperty s inner join sp_item i on i.id=s.itemId" + where
                        + " order by 1, 2";
                    break;
                case BatchEditTypeEnum.Nums:
                    sql = "select i.id, i.name, i.nums, i.kcItemId from sp_item i" + where + " order by i.id";
                    break;
                case BatchEditTypeEnum.Description:
                    sql = "select i.id, i.name, c.content from sp_item i left join sp_itemContent c on c.itemId=i.id" + where + " order by i.id";
                    break;
                case BatchEditTypeEnum.AfterSale:
                    sql = "select i.id, i.name, i.shopId, i.afterSaleId from sp_item i" + where + " order by i.id";
                    break;
                case BatchEditTypeEnum.PrdProperty:
                    sql = "select i.id, i.name, i.shopId, i.sysId, i.spSortId from sp_item i" + where + " order by i.id";
                    break;
                default:
                    sql = "select i.id, i.name from sp_item i" + where + " order by i.id";
                    break;
            }
            return DbUtil.FindBySql(sql, sysId);
        }

        /// <summary>
        /// Saves one row of GetBatchEditInfo in a transaction of its own and returns it. A sell
        /// property's row of Price is saved only with isSaveSell. A new quantity also goes to the
        /// products that share the product's stock (kcItemId).
        /// </summary>
        public EntityCustom Save(EntityCustom info, BatchEditTypeEnum batchEditType, bool isSaveSell)
        {
            int id = info.GetInt("id");
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                switch (batchEditType)
                {
                    case BatchEditTypeEnum.Title:
                        UpdateItem(helper, id, item => item["name"] = info.GetString("name"));
                        break;
                    case BatchEditTypeEnum.Price:
                        if (info.GetInt("skuId") <= 0)
                        {
                            UpdateItem(helper, id, item => item["price"] = info.GetDecimal("price"));
                        }
                        else if (isSaveSell)
                        {
                            Entity sku = new Entity("sp_sellProperty", helper).GetFirstByWhere("id={0} and itemId={1}", info.GetInt("skuId"), id);
                            if (sku == null)
                            {
                                throw new ArgumentException("商品" + id + "没有销售属性" + info.GetInt("skuId"));
                            }
                            sku["price"] = info.GetDecimal("price");
                            sku.UpdateByKey();
                            UpdateItem(helper, id, item => { });
                        }
                        break;
                    case BatchEditTypeEnum.Nums:
                        int kcItemId = 0;
                        UpdateItem(helper, id, item =>
                        {
                            item["nums"] = info.GetInt("nums");
                            kcItemId = item.GetInt("kcItemId");
                        });
                        if (kcItemId > 0)
                        {
                            foreach (Entity shared in new Entity("sp_item", helper).FindByWhere("kcItemId={0} and id<>{1}", kcItemId, id))
                            {
                                UpdateItem(helper, shared.GetInt("id"), item => item["nums"] = info.GetInt("nums"));
                            }
                        }
                        break;
                    case BatchEditTypeEnum.AfterSale:
                        UpdateItem(helper, id, item => item["afterSaleId"] = info.GetString("afterSaleId"));
                        break;
                    default:
                        throw new NotSupportedException("不能批量保存" + batchEditType);
                }
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
            return info;
        }

        /// <summary>
        /// Gives a product the category and property values of a platform (see SaveProperties);
        /// shopId 0 means any shop. The caller records the change for the sync.
        /// </summary>
        public EntityCustom EditProductProperty(IDbHelper dbHelper, int prdId, int shopId, IList<EditSortPropertyDTO> proValues)
        {
            return SaveProperties(dbHelper, prdId, shopId > 0 ? new List<int> { shopId } : null, proValues);
        }

        /// <summary>
        /// The shop's after-sale descriptions.
        /// </summary>
        public IList<Entity> GetAfterSales(int shopId)
        {
            return new Entity("sys_afterSaleTpl").FindByWhere("shopId={0} order by id", shopId);
        }

        public Entity GetAfterSaleById(string afterSaleId, int shopId)
        {
            return new Entity("sys_afterSaleTpl").GetFirstByWhere("code={0} and shopId={1}", afterSaleId, shopId);
        }

        /// <summary>
        /// Replaces the product's properties (not its sell properties) with the values and gives it
        /// their category; null values leave the product as it is (the values came from a product
        /// of another platform). A product outside shopIds (null: any) is refused. Returns the
        /// product's id, name, sysId and spSortId.
        /// </summary>
        protected EntityCustom SaveProperties(IDbHelper dbHelper, int prdId, ICollection<int> shopIds, IEnumerable<EditSortPropertyDTO> proValues)
        {
            Entity item = FindItem(dbHelper, prdId);
            CheckShop(item, shopIds);
            if (proValues != null)
            {
                List<EditSortPropertyDTO> values = proValues.ToList();
                if (values.Count > 0)
                {
                    item["spSortId"] = values[0].SortId;
                }
                new Entity("sp_property", dbHelper).DeleteByWhere("itemId={0} and isSellPro=0", prdId);
                foreach (EditSortPropertyDTO value in values)
                {
                    Entity property = new Entity("sp_property", dbHelper);
                    property["itemId"] = prdId;
                    property["sysId"] = item.GetInt("sysId");
                    property["propertyId"] = value.PropertyId;
                    property["name"] = value.Name;
                    property["value"] = value.Value;
                    property["isSellPro"] = 0;
                    property.Insert();
                }
                item["modifyDate"] = DateTime.Now;
                item.UpdateByKey();
            }
            EntityCustom result = new EntityCustom();
            foreach (string name in new[] { "id", "name", "sysId", "spSortId" })
            {
                result[name] = item[name];
            }
            return result;
        }

        /// <summary>
        /// Changes the product row inside the caller's transaction and records the change for the sync.
        /// </summary>
        protected void UpdateItem(IDbHelper dbHelper, int productId, Action<Entity> change)
        {
            Entity item = FindItem(dbHelper, productId);
            change(item);
            item["modifyDate"] = DateTime.Now;
            item.UpdateByKey();
            SaveItemOperation(dbHelper, productId, ListOperationEnum.Edit);
        }

        protected static Entity FindItem(IDbHelper dbHelper, int productId)
        {
            Entity item = new Entity("sp_item", dbHelper).FindByKey(productId);
            if (item == null)
            {
                throw new ArgumentException("商品" + productId + "不存在");
            }
            return item;
        }

        protected static void CheckShop(Entity item, ICollection<int> shopIds)
        {
            if (shopIds != null && !shopIds.Contains(item.GetInt("shopId")))
            {
                throw new InvalidOperationException("商品" + item.GetInt("id") + "不在所选店铺中");
            }
        }

        /// <summary>
        /// Product ids joined by commas for an "in (...)" list.
        /// </summary>
        protected static string IdList(IEnumerable<int> ids)
        {
            string list = string.Join(",", ids ?? new int[0]);
            return list.Length == 0 ? "0" : list;
        }
    }
}
