using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonUtil;
using DataUtil;

namespace NetShopClientService
{
    /// <summary>
    /// The presenters' batch edit: the grids of the edit screens, and one product's change at a
    /// time inside the caller's transaction, each recorded for the sync. Field names are columns
    /// of sp_item.
    /// </summary>
    public class BatchEditService : NetShop.Client.Service.BatchEditService
    {
        #region saving
        public void EditProuctFieldValue(IDbHelper dbHelper, int productId, string fieldName, string value)
        {
            UpdateItem(dbHelper, productId, item => item[fieldName] = value);
        }

        public void EditProuctPriceRise(IDbHelper dbHelper, int productId, string fieldName, string value)
        {
            UpdateItem(dbHelper, productId, item => item[fieldName] = DataConvert.ToDecimal(value));
        }

        /// <summary>
        /// Puts the product of the shop into the shop categories shopSortIds (ids joined by
        /// commas), named as in allShopSorts; ids the shop doesn't have are left out.
        /// </summary>
        public void EditProductShopSort(IDbHelper dbHelper, int productId, int shopId, Dictionary<int, string> allShopSorts, string shopSortIds)
        {
            UpdateItem(dbHelper, productId, item =>
            {
                CheckShop(item, new List<int> { shopId });
                Dictionary<int, string> chosen = new Dictionary<int, string>();
                foreach (int sortId in ParseIds(shopSortIds).Where(allShopSorts.ContainsKey))
                {
                    chosen[sortId] = allShopSorts[sortId];
                }
                SetShopSorts(item, chosen);
            });
        }

        public void EditProductCity(IDbHelper dbHelper, int productId, string province, string city)
        {
            UpdateItem(dbHelper, productId, item =>
            {
                item["province"] = province;
                item["city"] = city;
            });
        }

        /// <summary>
        /// onSell is how the product goes on sale; value the day and hour, min the time of it.
        /// </summary>
        public void EditProductOnSell(IDbHelper dbHelper, int productId, string onSell, string value, string hour, string min)
        {
            UpdateItem(dbHelper, productId, item =>
            {
                item["onSell"] = onSell;
                item["onSellDate"] = string.IsNullOrEmpty(value) ? (object)null : DataConvert.ToDateTime(value);
                item["onSellHour"] = hour;
                item["onSellMin"] = min;
            });
        }

        /// <summary>
        /// Sets the product's price to value; its sell properties (rows of sellProps, a table of
        /// prd_sellproperty) get the same price with useNewPrice, otherwise their own price worked
        /// out with the calculator (opeSign, operand).
        /// </summary>
        public void EditProductPrice(IDbHelper dbHelper, DataTable sellProps, int productId, string fieldName, string value, bool useNewPrice, string opeSign, decimal operand)
        {
            UpdateItem(dbHelper, productId, item => item[fieldName] = DataConvert.ToDecimal(value));
            foreach (DataRow row in sellProps.Select("productid=" + productId))
            {
                decimal price = useNewPrice ? DataConvert.ToDecimal(value) : DataConvert.ToDecimal(new PriceEdit(DataConvert.ToDecimal(row["price"]), opeSign, operand).Edit());
                dbHelper.ExecuteNonQuery("update sp_sellProperty set price={0} where id={1}", price, DataConvert.ToInt(row["id"]));
            }
        }

        /// <summary>
        /// Sets the sell type; with changePriceRaise also the price rise (the step of an auction).
        /// </summary>
        public void EditProductSellType(IDbHelper dbHelper, int productId, string fieldName, string value, bool changePriceRaise, string priceRaise)
        {
            UpdateItem(dbHelper, productId, item =>
            {
                item[fieldName] = value;
                if (changePriceRaise)
                {
                    item["priceRise"] = DataConvert.ToDecimal(priceRaise);
                }
            });
        }

        /// <summary>
        /// Sets who pays the freight and the fees; a product whose shop has a freight template in
        /// shopShipTemp (shop id to sys_shipTpl id) uses that template instead of the fees.
        /// </summary>
        public void EditProductShipWay(IDbHelper dbHelper, int productId, string shipWay, string slow, string fast, string ems, Dictionary<int, int> shopShipTemp)
        {
            UpdateItem(dbHelper, productId, item =>
            {
                int tplId;
                if (shopShipTemp == null || !shopShipTemp.TryGetValue(item.GetInt("shopId"), out tplId) || tplId <= 0)
                {
                    tplId = 0;
                }
                item["shipWay"] = shipWay;
                item["useShipTpl"] = tplId > 0 ? "1" : "0";
                item["shipTplId"] = tplId;
                item["shipSlow"] = DataConvert.ToDecimal(slow);
                item["shipFast"] = DataConvert.ToDecimal(fast);
                item["shipEMS"] = DataConvert.ToDecimal(ems);
            });
        }

        /// <summary>
        /// Gives the product the category and property values; shopIds (joined by commas, null:
        /// any) are the shops whose products may change.
        /// </summary>
        public void EditProductProperty(IDbHelper dbHelper, int productId, string shopIds, IList<NetShopClientDTO.EditSortPropertyDTO> values)
        {
            SaveProperties(dbHelper, productId, shopIds == null ? null : ParseIds(shopIds), values);
            SaveItemOperation(dbHelper, productId, NetShop.OperateUtil.ListOperationEnum.Edit);
        }

        /// <summary>
        /// Gives the product the platform categories sorts: the one of its own platform becomes
        /// its category, the others the categories it takes on those platforms (sp_sysSort).
        /// </summary>
        public void EditProductSysSort(IDbHelper dbHelper, int productId, string shopIds, IList<Entity> sorts)
        {
            UpdateItem(dbHelper, productId, item =>
            {
                CheckShop(item, shopIds == null ? null : ParseIds(shopIds));
                foreach (Entity sort in sorts)
                {
                    int sysId = sort.GetInt("sysId");
                    if (sysId == item.GetInt("sysId"))
                    {
                        item["spSortId"] = sort.GetInt("id");
                        continue;
                    }
                    Entity rel = new Entity("sp_sysSort", dbHelper).GetFirstByWhere("itemId={0} and sysId={1}", productId, sysId) ?? new Entity("sp_sysSort", dbHelper);
                    rel["itemId"] = productId;
                    rel["sysId"] = sysId;
                    rel["sysSortId"] = sort.GetInt("id");
                    rel.InsertOrUpdateByKey();
                }
            });
        }
        #endregion

        #region the grids
        /// <summary>
        /// The products with the field's value (oldValue) and the value to save (newValue):
        /// fieldValue, or the old value when fieldValue is null.
        /// </summary>
        public DataTable GetEditDataSource(IList<int> idList, string fieldName, string fieldValue)
        {
            DataTable dt = Load(idList, fieldName, "");
            foreach (DataRow row in dt.Rows)
            {
                row["newValue"] = fieldValue ?? DataConvert.ToString(row["oldValue"]);
            }
            return dt;
        }

        /// <summary>
        /// The quantities; isSysDeff tells whether some product shares its stock with other
        /// products, which then take its new quantity too.
        /// </summary>
        public DataTable GetEditDataSourceForNums(IList<int> idList, string fieldName, ref bool isSysDeff)
        {
            isSysDeff = DbUtil.GetIntBySql("select count(*) from sp_item i where i.id in (" + IdList(idList) + ") and i.kcItemId>0 and exists (select 1 from sp_item o where o.kcItemId=i.kcItemId and o.id<>i.id)") > 0;
            return GetEditDataSource(idList, fieldName, null);
        }

        public DataTable GetEditDataSourceNewOrOld(IList<int> idList, string fieldName)
        {
            return GetEditDataSource(idList, fieldName, null);
        }

        /// <summary>
        /// Who pays the freight, with the freight template used and the fees.
        /// </summary>
        public DataTable GetEditDataSourceShipWay(IList<int> idList, string fieldName)
        {
            return Load(idList, fieldName, ", i.useShipTpl, t.name as tplName, i.shipSlow, i.shipFast, i.shipEMS");
        }

        /// <summary>
        /// The sell type with the price rise.
        /// </summary>
        public DataTable GetEditDataSourceSellType(IList<int> idList, string fieldName)
        {
            return Load(idList, fieldName, ", i.priceRise");
        }

        public DataTable GetEditDataSourceValidDate(IList<int> idList, string fieldName)
        {
            return Load(idList, fieldName, "");
        }

        /// <summary>
        /// Platform categories to choose from, of the platforms where userName has shops: the top
        /// ones for level 1 or without parents, else the children of the parents.
        /// </summary>
        public DataTable GetEditDataSourceForSysSort(IList<Entity> parents, int level, string userName)
        {
            string where = level <= 1 || parents == null || parents.Count == 0
                ? "parentId=0"
                : "parentId in (" + IdList(parents.Select(p => p.GetInt("id"))) + ")";
            return DbUtil.FindDtBySql("select id, sysId, name, parentId from sys_sysSort where " + where
                + " and sysId in (select sysId from sys_shop where isDelete=0 and sszgUserName={0}) order by sysId, id", userName ?? "");
        }

        /// <summary>
        /// id, name, the field as oldValue, more columns, and an empty newValue.
        /// </summary>
        private static DataTable Load(IList<int> idList, string fieldName, string moreColumns)
        {
            if (DbHelperFactory.GetDbHelper().GetField("sp_item", fieldName) == null)
            {
                throw new ArgumentException("商品没有字段" + fieldName);
            }
            DataTable dt = DbUtil.FindDtBySql("select i.id, i.name, i.[" + fieldName + "] as oldValue" + moreColumns
                + " from sp_item i left join sys_shipTpl t on t.id=i.shipTplId where i.id in (" + IdList(idList) + ") order by i.id");
            dt.Columns.Add("newValue", typeof(string));
            return dt;
        }

        private static List<int> ParseIds(string ids)
        {
            return (ids ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(DataConvert.ToInt).ToList();
        }
        #endregion
    }
}
