using System;
using System.Collections.Generic;
using System.Linq;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.DAL.QQ;
using NetShop.OperateUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Loads the chosen QQ buy products for a batch edit and saves one product's change at a time;
    /// each saved change is recorded for the sync.
    /// </summary>
    public class QQBatchEditService : ProductBase
    {
        /// <summary>
        /// The chosen products, each with what the edit type changes: name (Title), price (Price),
        /// content (Description), or shopId and spSortId (Property).
        /// </summary>
        public IList<EntityCustom> GetBatchEditInfo(List<int> lstPrdIds, QQBatchEditTypeEnum batchEditType)
        {
            string columns;
            switch (batchEditType)
            {
                case QQBatchEditTypeEnum.Price:
                    columns = "i.id, i.name, i.price";
                    break;
                case QQBatchEditTypeEnum.Description:
                    columns = "i.id, i.name, c.content";
                    break;
                case QQBatchEditTypeEnum.Property:
                    columns = "i.id, i.name, i.shopId, i.spSortId";
                    break;
                default:
                    columns = "i.id, i.name";
                    break;
            }
            string ids = string.Join(",", (lstPrdIds ?? new List<int>()).Select(i => i.ToString()));
            return new EntityCustom().FindBySql("select " + columns + " from sp_item i left join sp_itemContent c on c.itemId=i.id where i.id in (" + (ids.Length == 0 ? "0" : ids) + ") order by i.id");
        }

        /// <summary>
        /// Saves the product's new name, price or description (contentFormat when the browser
        /// formatted it, else content) and records the change; returns info.
        /// </summary>
        public EntityCustom Save(EntityCustom info, QQBatchEditTypeEnum batchEditType)
        {
            int id = info.GetInt("id");
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                Entity item = new Entity("sp_item", helper).FindByKey(id);
                if (item == null)
                {
                    throw new ArgumentException("商品" + id + "不存在");
                }
                switch (batchEditType)
                {
                    case QQBatchEditTypeEnum.Title:
                        item["name"] = info.GetString("name");
                        break;
                    case QQBatchEditTypeEnum.Price:
                        item["price"] = info.GetDecimal("price");
                        break;
                    case QQBatchEditTypeEnum.Description:
                        SaveContent(helper, id, info.GetField("contentFormat") != null ? info.GetString("contentFormat") : info.GetString("content"));
                        break;
                    default:
                        throw new NotSupportedException("不能批量保存" + batchEditType);
                }
                item["modifyDate"] = DateTime.Now;
                item.UpdateByKey();
                SaveQQBuyOperation(helper, id, ListOperationEnum.Edit);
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
        /// Gives a product of the shop the category and property values (qq_itemProperty) inside
        /// the caller's transaction; null values leave it as it is. The caller records the change.
        /// Returns the product's id, name and spSortId.
        /// </summary>
        public EntityCustom EditProductProperty(IDbHelper dbHelper, int itemId, int shopId, IList<EditSortPropertyDTO> proValues)
        {
            Entity item = new Entity("sp_item", dbHelper).FindByKey(itemId);
            if (item == null || (shopId > 0 && item.GetInt("shopId") != shopId))
            {
                throw new ArgumentException("商品" + itemId + "不在所选店铺中");
            }
            if (proValues != null)
            {
                if (proValues.Count > 0)
                {
                    item["spSortId"] = proValues[0].SortId;
                }
                QQItemDal.ReplaceRows(dbHelper, QQItemDal.Properties, itemId, proValues.Select(v =>
                {
                    Entity row = new Entity(QQItemDal.Properties);
                    row["propertyId"] = v.PropertyId;
                    row["name"] = v.Name;
                    row["value"] = v.Value;
                    row["propertyKeys"] = DbUtil.GetStringBySql("select keys from sys_sysProperty where id={0}", v.PropertyId);
                    return row;
                }).ToList());
                item["modifyDate"] = DateTime.Now;
                item.UpdateByKey();
            }
            EntityCustom result = new EntityCustom();
            foreach (string name in new[] { "id", "name", "spSortId" })
            {
                result[name] = item[name];
            }
            return result;
        }
    }
}
