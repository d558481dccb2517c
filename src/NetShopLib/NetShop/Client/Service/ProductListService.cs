using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The product list of a shop: the page of a node, the recycle bin, sale state, shop
    /// categories, shared stock between products and the reads behind copies.
    /// </summary>
    public class ProductListService : ProductBase
    {
        #region the list
        /// <summary>
        /// The products of the query's page, with the query's TotalCount and PageCount set.
        /// </summary>
        public DataTable GetPrdInfo(ProductListQuery productListQuery)
        {
            return PlatformProductList.FindRows("select id, name, code, price, nums, state, shopSortNames, onLineKey, modifyDate from sp_item", productListQuery);
        }

        /// <summary>
        /// The number of the shop's products: all that are not deleted, on sale, in stock and in
        /// the recycle bin.
        /// </summary>
        public DataTable GetGoodsCountInfo(int shopId, int sysId)
        {
            return DbUtil.FindDtBySql(@"select sum(case when isDelete=0 then 1 else 0 end) as allCount,
                sum(case when isDelete=0 and state={2} then 1 else 0 end) as onSaleCount,
                sum(case when isDelete=0 and state={3} then 1 else 0 end) as inStockCount,
                sum(isDelete) as recycleCount
                from sp_item where shopId={0} and sysId={1} and isTmp=0", shopId, sysId, (int)ProductStateEnum.出售中, (int)ProductStateEnum.仓库中);
        }

        /// <summary>
        /// The chosen products by id, each with the url of its page on the platform ("" before it
        /// is uploaded).
        /// </summary>
        public Dictionary<int, Entity> GetSelectedPrdInfo(List<int> lstPrdIds, int sysId)
        {
            return PlatformProductList.FindSelected(lstPrdIds, sysId, this, id => new Entity("sp_item").FindByKey(id));
        }

        /// <summary>
        /// The page of an item on its platform.
        /// </summary>
        public string GetUrl(int sysId, string itemId)
        {
            if (sysId == LocalShopSysId)
            {
                return "";
            }
            return PlatformApi.SiteUrl(SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(sysId))) + "store/items/" + itemId;
        }

        /// <summary>
        /// The columns the user chose for the grid (saved with the grid's column order), and the
        /// grid's id.
        /// </summary>
        public DataTable GetSelectSortColunms(string controlName, string fileName, ref int gridViewId)
        {
            gridViewId = DbUtil.GetIntBySql("select id from sys_gridView where controlName={0} and fileName={1}", controlName, fileName);
            return DbUtil.FindDtBySql("select * from sys_gridViewColumn where isSelect=1 and gridViewId={0} order by sortIndex", gridViewId);
        }
        #endregion

        #region shop categories, sale state, description
        /// <summary>
        /// Sets the shop categories of a product of the shop: type "add" adds the chosen ones to
        /// those it has, any other type replaces them. False when the product is not of the shop.
        /// </summary>
        public bool SaveShopSort(string type, int itemId, int shopId, string sortIds, string sortNames, Dictionary<int, string> dicShopSortIdAndName)
        {
            return Save(itemId, (helper, item) =>
            {
                if (item.GetInt("shopId") != shopId)
                {
                    return false;
                }
                if (type == "add")
                {
                    Dictionary<int, string> merged = new Dictionary<int, string>();
                    string[] oldIds = (item.GetString("shopSortIds") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    string[] oldNames = (item.GetString("shopSortNames") ?? "").Split(',');
                    for (int i = 0; i < oldIds.Length; i++)
                    {
                        merged[DataConvert.ToInt(oldIds[i])] = i < oldNames.Length ? oldNames[i] : "";
                    }
                    foreach (KeyValuePair<int, string> pair in dicShopSortIdAndName.Where(p => p.Key != -1))
                    {
                        merged[pair.Key] = pair.Value;
                    }
                    SetShopSorts(item, merged);
                }
                else
                {
                    item["shopSortIds"] = sortIds;
                    item["shopSortNames"] = sortNames;
                }
                item["modifyDate"] = DateTime.Now;
                item.UpdateByKey();
                SaveItemOperation(helper, itemId, ListOperationEnum.Edit);
                return true;
            });
        }

        /// <summary>
        /// Puts a product on sale (OnSale) or into stock (InStock) and records it for the sync.
        /// </summary>
        public bool SaveOnSell(int itemId, ListOperationEnum listOperationEnum)
        {
            return Save(itemId, (helper, item) =>
            {
                if (listOperationEnum == ListOperationEnum.OnSale)
                {
                    item["state"] = (int)ProductStateEnum.出售中;
                }
                else if (listOperationEnum == ListOperationEnum.InStock)
                {
                    item["state"] = (int)ProductStateEnum.仓库中;
                }
                item["modifyDate"] = DateTime.Now;
                item.UpdateByKey();
                SaveItemOperation(helper, itemId, listOperationEnum);
                return true;
            });
        }

        public bool SaveItemContent(int itemId, string itemContent)
        {
            return Save(itemId, (helper, item) =>
            {
                SaveContent(helper, itemId, itemContent);
                SaveItemOperation(helper, itemId, ListOperationEnum.Edit);
                return true;
            });
        }

        public string GetContentByItemId(int itemId)
        {
            return GetContent(false, itemId);
        }

        /// <summary>
        /// Runs work on the product in one transaction; false when the product is missing, the work
        /// says no, or it fails.
        /// </summary>
        private static bool Save(int itemId, Func<IDbHelper, Entity, bool> work)
        {
            return TryInTransaction(helper =>
            {
                Entity item = new Entity("sp_item", helper).FindByKey(itemId);
                return item != null && work(helper, item);
            });
        }
        #endregion

        #region recycle bin
        /// <summary>
        /// Moves a product into the recycle bin; isUpload "1" also deletes it on its platform at
        /// the next sync.
        /// </summary>
        public bool DeleteItemList(int itemId, string isUpload)
        {
            return Save(itemId, (helper, item) =>
            {
                item["isDelete"] = 1;
                item["modifyDate"] = DateTime.Now;
                item.UpdateByKey();
                if (isUpload == "1" && !string.IsNullOrEmpty(item.GetString("onLineKey")))
                {
                    SaveItemOperation(helper, itemId, ListOperationEnum.Delete);
                }
                return true;
            });
        }

        /// <summary>
        /// Takes a product back out of the recycle bin.
        /// </summary>
        public bool RecItemList(int itemId)
        {
            return Save(itemId, (helper, item) =>
            {
                item["isDelete"] = 0;
                item["modifyDate"] = DateTime.Now;
                item.UpdateByKey();
                return true;
            });
        }

        /// <summary>
        /// Removes a product with all its parts for good.
        /// </summary>
        public bool DeleteItemListOver(int itemId)
        {
            return Save(itemId, (helper, item) =>
            {
                DeleteItemRows(helper, itemId);
                return true;
            });
        }

        /// <summary>
        /// The same removal, for each product of a shop's recycle bin.
        /// </summary>
        public bool DeleteItemListOverTree(int itemId)
        {
            return DeleteItemListOver(itemId);
        }

        /// <summary>
        /// The products in the shop's recycle bin.
        /// </summary>
        public IList<int> GetLstPrdIds(int shopId)
        {
            DataTable dt = DbUtil.FindDtBySql("select id from sp_item where shopId={0} and isDelete=1 and isTmp=0 order by id", shopId);
            return dt.Rows.Cast<DataRow>().Select(r => DataConvert.ToInt(r["id"])).ToList();
        }
        #endregion

        #region shared stock
        public Entity GetItem(int itemid)
        {
            return new Entity("sp_item").FindByKey(itemid);
        }

        public int GetkcItemId(int itemid)
        {
            return DbUtil.GetIntBySql("select kcItemId from sp_item where id={0}", itemid);
        }

        /// <summary>
        /// The other products that share the product's stock or carry its seller code.
        /// </summary>
        public IList<Entity> GetAssociatedPrds(int itemid, string code)
        {
            int kcItemId = GetkcItemId(itemid);
            return new Entity("sp_item").FindByWhere("id<>{0} and isDelete=0 and isTmp=0 and ((kcItemId>0 and kcItemId={1}) or (code<>'' and code={2})) order by id",
                itemid, kcItemId, code ?? "");
        }

        /// <summary>
        /// Links curItem to the stock of newRelativeItem: both get one kcItemId (the id of the
        /// first product of the stock) and curItem takes its quantity. A null newRelativeItem
        /// unlinks curItem.
        /// </summary>
        public void UpdateItemsKcInfo(IDbHelper dbHelper, Entity curItem, Entity newRelativeItem)
        {
            Entity cur = new Entity("sp_item", dbHelper);
            cur["id"] = curItem.GetInt("id");
            if (newRelativeItem == null)
            {
                cur["kcItemId"] = 0;
                cur.UpdateByKey();
                return;
            }
            int kcItemId = newRelativeItem.GetInt("kcItemId");
            if (kcItemId <= 0)
            {
                kcItemId = newRelativeItem.GetInt("id");
                Entity relative = new Entity("sp_item", dbHelper);
                relative["id"] = kcItemId;
                relative["kcItemId"] = kcItemId;
                relative.UpdateByKey();
            }
            cur["kcItemId"] = kcItemId;
            cur["nums"] = newRelativeItem.GetInt("nums");
            cur.UpdateByKey();
            curItem["kcItemId"] = kcItemId;
        }

        /// <summary>
        /// The products of the chosen shop, other than the current one, whose name and seller code
        /// hold the search words.
        /// </summary>
        public IList<EntityCustom> SearchAssociatedPrds(int currentItemId, int currentSortId, int currentSysId, int currentShopId, int selectedShopId, string searchName, string searchCode)
        {
            return new EntityCustom().FindBySql(@"select id, name, code, nums, kcItemId, shopId from sp_item where shopId={0} and id<>{1} and isDelete=0 and isTmp=0
                and ifnull(name,'') like '%{2}%' and ifnull(code,'') like '%{3}%' order by id", selectedShopId, currentItemId, searchName ?? "", searchCode ?? "");
        }
        #endregion

        #region parts and groups
        public IList<int> GetChildItemID(int parentid)
        {
            DataTable dt = DbUtil.FindDtBySql("select id from sp_item where parentId={0} order by id", parentid);
            return dt.Rows.Cast<DataRow>().Select(r => DataConvert.ToInt(r["id"])).ToList();
        }

        public Entity GetFoodSecurity(bool isTmp, int itemid)
        {
            return new Entity("sp_foodSecurity").GetFirstByWhere("itemId={0}", itemid);
        }

        /// <summary>
        /// The products of a QQ buy group.
        /// </summary>
        public IList<Entity> GetQQItemIdsList(int parentId)
        {
            return new Entity("sp_item").FindByWhere("parentId={0} and isDelete=0 order by id", parentId);
        }

        /// <summary>
        /// The products of a QQ buy group that the operation changes: those not on sale for
        /// OnSale, those on sale for InStock, all for another operation.
        /// </summary>
        public IList<Entity> GetQQItemIdsList(int parentId, ListOperationEnum listOperationEnum)
        {
            IList<Entity> list = GetQQItemIdsList(parentId);
            if (listOperationEnum == ListOperationEnum.OnSale)
            {
                return list.Where(e => e.GetInt("state") != (int)ProductStateEnum.出售中).ToList();
            }
            if (listOperationEnum == ListOperationEnum.InStock)
            {
                return list.Where(e => e.GetInt("state") == (int)ProductStateEnum.出售中).ToList();
            }
            return list;
        }

        public Entity GetPro(int itemId)
        {
            return new Entity("sp_item").FindByKey(itemId);
        }

        public Entity GetProContent(int itemId)
        {
            return new Entity("sp_itemContent").GetFirstByWhere("itemId={0}", itemId);
        }

        public IList<Entity> GetProProperty(int itemId, int sysId)
        {
            return new Entity("sp_property").FindByWhere("itemId={0} and sysId={1} order by id", itemId, sysId);
        }

        public IList<Entity> GetProSellProperty(int itemId, int sysId)
        {
            return new Entity("sp_sellProperty").FindByWhere("itemId={0} and sysId={1} order by id", itemId, sysId);
        }

        /// <summary>
        /// The shop categories (sys_shopSort) that the product stands in.
        /// </summary>
        public IList<Entity> GetProShopSort(int itemId)
        {
            return new Entity("sys_shopSort").FindByWhere("(','||(select shopSortIds from sp_item where id={0})||',') like '%,'||id||',%' order by id", itemId);
        }

        public IList<Entity> GetProSysSort(int itemId, int sysId)
        {
            return new Entity("sp_sysSort").FindByWhere("itemId={0} and sysId={1} order by id", itemId, sysId);
        }

        public IList<Entity> GetProCustomProperty(int itemId, int sysId)
        {
            return new Entity("sp_customProperty").FindByWhere("itemId={0} and sysId={1} order by id", itemId, sysId);
        }

        public IList<Entity> GetProCustomPropertyValue(int itemId, int sysId)
        {
            return new Entity("sp_customPropertyValue").FindByWhere("itemId={0} and sysId={1} order by id", itemId, sysId);
        }
        #endregion
    }
}
