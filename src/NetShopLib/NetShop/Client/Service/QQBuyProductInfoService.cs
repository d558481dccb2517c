using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataUtil;
using NetShop.Client.DTO.QQBuy;
using NetShop.DAL.QQ;
using NetShop.OperateUtil;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Reads and saves a QQ buy product for its edit view: the product (qq_item), its description,
    /// its parts (see QQItemDal) and the warehouses of its shop.
    /// </summary>
    public class QQBuyProductInfoService : ProductBase
    {
        private const int QQBuySysId = (int)SysInfoEnum.QQBuy;

        /// <summary>
        /// The values the properties of the category offer.
        /// </summary>
        public DataTable GetPropertyValueDtBySortId(int sortId)
        {
            return DbUtil.FindDtBySql("select * from sys_sysPropertyValue where sortId={0} order by id", sortId);
        }

        /// <summary>
        /// The shop's warehouses as the platform holds them now (records of stockInfos with the
        /// shop's sellerId); a warehouse keeps its row here, so stock rows keep pointing at it.
        /// </summary>
        public DataTable GetQQStockInfoList(int shopId)
        {
            Entity shop = new Entity("sys_shop").FindByKey(shopId);
            JArray houses = PlatformApi.Query(SysInfoGetter.GetSysNameByEnum(SysInfoEnum.QQBuy), "stockInfos",
                new Dictionary<string, object> { { "sellerId", shop == null ? "" : shop.GetString("sellerId") ?? "" } });
            foreach (JObject house in houses)
            {
                Entity row = new Entity("qq_stockInfo").GetFirstByWhere("shopId={0} and storeHouseId={1}", shopId, (int)house["storeHouseId"]) ?? new Entity("qq_stockInfo");
                row["shopId"] = shopId;
                row["storeHouseId"] = (int)house["storeHouseId"];
                row["storeHouseName"] = (string)house["storeHouseName"];
                row.InsertOrUpdateByKey();
            }
            return DbUtil.FindDtBySql("select * from qq_stockInfo where shopId={0} order by id", shopId);
        }

        public IList<Entity> GetStockInfoList(int shopId)
        {
            return new Entity("qq_stockInfo").FindByWhere("shopId={0} order by id", shopId);
        }

        /// <summary>
        /// The QQ buy product (with its category as sysSortId), null when there is none.
        /// </summary>
        public Entity GetQQItem(int qqItemId)
        {
            return new Entity("qq_item").FindByKey(qqItemId);
        }

        public IList<Entity> GetSellSortList(int qqItemId)
        {
            return QQItemDal.GetRows(QQItemDal.SellerSorts, qqItemId);
        }

        public Entity GetItemDetail(int qqItemId)
        {
            return new Entity("sp_itemContent").GetFirstByWhere("itemId={0}", qqItemId);
        }

        public IList<Entity> GetItemPicList(int qqItemId)
        {
            return new Entity(QQItemDal.Pictures).FindByWhere("itemId={0} order by picIndex", qqItemId);
        }

        public IList<Entity> GetPropertyList(int qqItemId)
        {
            return QQItemDal.GetRows(QQItemDal.Properties, qqItemId);
        }

        public IList<Entity> GetItemStockList(int qqItemId)
        {
            return QQItemDal.GetRows(QQItemDal.Stocks, qqItemId);
        }

        /// <summary>
        /// The sell-property combination of a product of a group, null for a product without one.
        /// </summary>
        public QQBuyItemSellPropertyDTO GetItemSellProperty(int id, int parentId)
        {
            Entity row = new Entity("sp_sellProperty").GetFirstByWhere("itemId={0} and sysId={1}", id, QQBuySysId);
            return row == null ? null : new QQBuyItemSellPropertyDTO { SellProInfos = row.GetString("sellProInfos"), Code = row.GetString("code") };
        }

        public Entity GetShopSortById(int shopSortId)
        {
            return new Entity("sys_shopSort").FindByKey(shopSortId);
        }

        /// <summary>
        /// The other products of the product's group (its head and the head's other products).
        /// </summary>
        public IList<Entity> GetOtherChildItemsList(int childItemId)
        {
            int headId = DbUtil.GetIntBySql("select case when parentId>0 then parentId else id end from sp_item where id={0}", childItemId);
            return new Entity("sp_item").FindByWhere("(id={0} or parentId={0}) and id<>{1} and isDelete=0 order by id", headId, childItemId);
        }

        /// <summary>
        /// Saves the product with its description and parts (the stock rows of ItemStockList);
        /// false when the save fails, and then nothing is saved.
        /// </summary>
        public bool SaveChildItem(QQItemTablesDTO qqItemTables)
        {
            return TryInTransaction(helper =>
            {
                int id = qqItemTables.Item.GetInt("id");
                Entity item = CopyItem(helper, qqItemTables.Item);
                item["spSortId"] = qqItemTables.Item.GetInt("sysSortId");
                item["modifyDate"] = DateTime.Now;
                item.UpdateByKey();
                SaveShared(helper, id, qqItemTables);
                QQItemDal.ReplaceRows(helper, QQItemDal.Stocks, id, qqItemTables.ItemStockList);
                SaveQQBuyOperation(helper, id, ListOperationEnum.Edit);
                return true;
            });
        }

        /// <summary>
        /// Gives the chosen other products of the group the saved product's description, pictures,
        /// shop categories and properties; their stock stays their own.
        /// </summary>
        public void SaveOtherChildItems(QQItemTablesDTO qqItemTables, SaveOtherChildItemsEntityDTO viewEntity)
        {
            if (!TryInTransaction(helper =>
            {
                foreach (int id in viewEntity.ChildItemIds ?? new List<int>())
                {
                    Entity item = new Entity("sp_item", helper).FindByKey(id);
                    item["modifyDate"] = DateTime.Now;
                    item.UpdateByKey();
                    SaveShared(helper, id, CopyOfShared(qqItemTables));
                    SaveQQBuyOperation(helper, id, ListOperationEnum.Edit);
                }
                return true;
            }))
            {
                throw new InvalidOperationException("保存同组商品失败");
            }
        }

        /// <summary>
        /// Makes a new product of shop shopId in category sortId, one product per sell-property
        /// combination of DicItemStockList (the first heads the group, the others belong to it),
        /// each with its stock rows and the description and parts; returns their ids.
        /// </summary>
        public List<int> InsertItem(QQItemTablesDTO qqItemTables, int shopId, int sortId)
        {
            List<int> ids = new List<int>();
            Dictionary<QQBuyItemSellPropertyDTO, IList<Entity>> combinations = qqItemTables.DicItemStockList
                ?? new Dictionary<QQBuyItemSellPropertyDTO, IList<Entity>> { { new QQBuyItemSellPropertyDTO(), null } };
            bool ok = TryInTransaction(helper =>
            {
                foreach (KeyValuePair<QQBuyItemSellPropertyDTO, IList<Entity>> combination in combinations)
                {
                    Entity item = CopyItem(helper, qqItemTables.Item);
                    item["id"] = null;
                    item["shopId"] = shopId;
                    item["sysId"] = QQBuySysId;
                    item["spSortId"] = sortId;
                    item["isTmp"] = 0;
                    item["isDelete"] = 0;
                    item["parentId"] = ids.Count > 0 ? ids[0] : 0;
                    if (!string.IsNullOrEmpty(combination.Key.Code))
                    {
                        item["code"] = combination.Key.Code;
                    }
                    if (combination.Value != null)
                    {
                        item["nums"] = combination.Value.Sum(s => s.GetInt("stockCount"));
                    }
                    item["sszgUserName"] = UserName;
                    item["crtDate"] = DateTime.Now;
                    item["modifyDate"] = DateTime.Now;
                    int id = item.Insert();
                    ids.Add(id);
                    if (!string.IsNullOrEmpty(combination.Key.SellProInfos))
                    {
                        Entity sell = new Entity("sp_sellProperty", helper);
                        sell["itemId"] = id;
                        sell["sysId"] = QQBuySysId;
                        sell["sellProInfos"] = combination.Key.SellProInfos;
                        sell["code"] = combination.Key.Code;
                        sell["price"] = item["price"];
                        sell["nums"] = item["nums"];
                        sell.Insert();
                    }
                    SaveShared(helper, id, CopyOfShared(qqItemTables));
                    QQItemDal.ReplaceRows(helper, QQItemDal.Stocks, id, QQItemDal.CopyOf(combination.Value));
                }
                SaveQQBuyOperation(helper, ids[0], ListOperationEnum.Add);
                return true;
            });
            if (!ok)
            {
                throw new InvalidOperationException("新增QQ网购商品失败");
            }
            return ids;
        }

        /// <summary>
        /// The description, pictures, shop categories (also the product's shopSortIds) and
        /// properties of the product; those that are null stay as they are.
        /// </summary>
        private static void SaveShared(IDbHelper helper, int itemId, QQItemTablesDTO tables)
        {
            if (tables.ItemDetail != null)
            {
                SaveContent(helper, itemId, tables.ItemDetail.GetString("content"));
            }
            QQItemDal.ReplaceRows(helper, QQItemDal.Pictures, itemId, tables.ItemPicList);
            QQItemDal.ReplaceRows(helper, QQItemDal.Properties, itemId, tables.ItemPropertyList);
            if (tables.ItemSellerSortList != null)
            {
                QQItemDal.ReplaceRows(helper, QQItemDal.SellerSorts, itemId, tables.ItemSellerSortList);
                Entity item = new Entity("sp_item", helper);
                item["id"] = itemId;
                SetShopSorts(item, tables.ItemSellerSortList.ToDictionary(s => s.GetInt("shopSortId"), s => s.GetString("shopSort")));
                item.UpdateByKey();
            }
        }

        private static QQItemTablesDTO CopyOfShared(QQItemTablesDTO tables)
        {
            return new QQItemTablesDTO
            {
                ItemDetail = tables.ItemDetail,
                ItemPicList = tables.ItemPicList == null ? null : QQItemDal.CopyOf(tables.ItemPicList),
                ItemPropertyList = tables.ItemPropertyList == null ? null : QQItemDal.CopyOf(tables.ItemPropertyList),
                ItemSellerSortList = tables.ItemSellerSortList == null ? null : QQItemDal.CopyOf(tables.ItemSellerSortList)
            };
        }

        private static Entity CopyItem(IDbHelper helper, Entity qqItem)
        {
            Entity item = new Entity("sp_item", helper);
            foreach (Field f in qqItem.Fields)
            {
                item[f.FieldName] = f.FieldValue;
            }
            return item;
        }
    }
}
