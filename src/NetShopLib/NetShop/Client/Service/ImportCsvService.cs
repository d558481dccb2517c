using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Saves the products read from the platforms' CSV files with their parts, and the lookups
    /// that turn the files' platform keys (categories, properties, shop categories, freight
    /// templates, districts) into the rows of this program.
    /// </summary>
    public class ImportCsvService : BaseService
    {
        #region product and its parts
        /// <summary>
        /// The shop of the product, 0 when there is none.
        /// </summary>
        public int GetShopId(int itemId)
        {
            return DbUtil.GetIntBySql("select shopId from sp_item where id={0}", itemId);
        }

        /// <summary>
        /// Removes the product with all its parts (its copy in the shop it was read into).
        /// </summary>
        public void DeleteOldShopData(IDbHelper helper, int itemId)
        {
            ProductBase.DeleteItemRows(helper, itemId);
        }

        /// <summary>
        /// Gives the product its platform category, the one of platform sysId with that key, and
        /// returns the category's id ("" when the platform has no such category).
        /// </summary>
        public string AddNewSort(IDbHelper helper, int sysId, int productId, int shopId, string sortKey)
        {
            Entity sort = new Entity("sys_sysSort", helper).GetFirstByWhere("sysId={0} and keys={1}", sysId, sortKey ?? "");
            if (sort == null)
            {
                return string.Empty;
            }
            Entity item = new Entity("sp_item", helper);
            item["spSortId"] = sort.GetInt("id");
            item.UpdateByWhere("id={0} and shopId={1}", productId, shopId);
            return sort.GetString("id");
        }

        /// <summary>
        /// Saves the food-safety text of a Taobao file ("prd_license_no:...;factory:...") as the
        /// product's food-safety row.
        /// </summary>
        public void AddFoodSecurity(IDbHelper helper, int sysId, int productId, int shopId, string foodSecurity)
        {
            Entity e = new Entity("sp_foodSecurity", helper);
            e.DeleteByWhere("itemId={0}", productId);
            e["itemId"] = productId;
            e["sysId"] = sysId;
            foreach (string pair in foodSecurity.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = pair.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }
                string[] words = pair.Substring(0, colon).Trim().Split('_');
                string column = words[0];
                for (int i = 1; i < words.Length; i++)
                {
                    column += words[i].Length == 0 ? "" : char.ToUpper(words[i][0]) + words[i].Substring(1);
                }
                e[column] = pair.Substring(colon + 1);
            }
            e.Insert();
        }

        public void SaveProductProperties(IDbHelper helper, ProductPropertyDTO dto)
        {
            Entity e = new Entity("sp_property", helper);
            e["itemId"] = dto.itemId;
            e["sysId"] = dto.sysId;
            e["propertyId"] = dto.propertyId;
            e["name"] = dto.name;
            e["value"] = dto.value;
            e["isSellPro"] = dto.isSellPro;
            e.Insert();
        }

        public void SaveProductSellProperties(IDbHelper helper, ProductSellPropertyDTO dto)
        {
            Entity e = new Entity("sp_sellProperty", helper);
            e["itemId"] = dto.itemId;
            e["sysId"] = dto.sysId;
            e["sellProInfos"] = dto.sellProInfos;
            e["price"] = dto.price;
            e["nums"] = dto.nums;
            e["code"] = dto.code;
            e["remark"] = dto.remark;
            e.Insert();
        }

        /// <summary>
        /// Sets the product's stock to the sum of its sell-property combinations.
        /// </summary>
        public void UploadItemTotalNums(IDbHelper helper, int productId, decimal totalNums)
        {
            Entity item = new Entity("sp_item", helper);
            item["nums"] = (int)totalNums;
            item.UpdateByWhere("id={0}", productId);
        }

        public void DeletePropertyByItemid(IDbHelper helper, int itemId)
        {
            new Entity("sp_property", helper).DeleteByWhere("itemId={0}", itemId);
        }

        public void DeleteSellPropertyByItemid(IDbHelper helper, int itemId)
        {
            new Entity("sp_sellProperty", helper).DeleteByWhere("itemId={0}", itemId);
        }

        public void DeleteCustomPropertyValueByItemid(IDbHelper helper, int itemId)
        {
            new Entity("sp_customPropertyValue", helper).DeleteByWhere("itemId={0}", itemId);
        }

        public void DeletecCustomPropertyByItemid(IDbHelper helper, int itemId)
        {
            new Entity("sp_customProperty", helper).DeleteByWhere("itemId={0}", itemId);
        }
        #endregion

        #region sell properties the seller named (Paipai)
        /// <summary>
        /// The product's own sell property of that name, 0 when it has none.
        /// </summary>
        public int GetPropertyId(string name, int productId)
        {
            return DbUtil.GetIntBySql("select id from sp_customProperty where customPropertyName={0} and itemId={1}", name, productId);
        }

        /// <summary>
        /// The value of the product's own sell property, 0 when it has none.
        /// </summary>
        public int GetPropertyValueId(string name, string value, int productId)
        {
            return DbUtil.GetIntBySql("select id from sp_customPropertyValue where customPropertyName={0} and customPropertyValue={1} and itemId={2}", name, value, productId);
        }

        /// <summary>
        /// Saves a new sell property of the product with its first value; gives both new ids.
        /// </summary>
        public void SaveProductCustomProperties(ProductCustomPropertyDTO property, ProductCustomPropertyValueDTO value, out int propertyId, out int valueId)
        {
            Entity e = new Entity("sp_customProperty");
            e["itemId"] = property.itemId;
            e["sysId"] = property.sysId;
            e["customPropertyName"] = property.customPropertyName;
            propertyId = e.Insert();
            SaveProductCustomProperties(propertyId, value, out propertyId, out valueId);
        }

        /// <summary>
        /// Saves a new value of the product's sell property propId; gives its id.
        /// </summary>
        public void SaveProductCustomProperties(int propId, ProductCustomPropertyValueDTO value, out int propertyId, out int valueId)
        {
            Entity e = new Entity("sp_customPropertyValue");
            e["itemId"] = value.itemId;
            e["sysId"] = value.sysId;
            e["customPropertyId"] = propId;
            e["customPropertyName"] = value.customPropertyName;
            e["customPropertyValue"] = value.customPropertyValue;
            propertyId = propId;
            valueId = e.Insert();
        }
        #endregion

        #region platform keys
        /// <summary>
        /// The value of the dictionary entry (sys_sysEnum) of that code and name.
        /// </summary>
        public string GetSysValueByCodeAndValue(int sysId, string code, string name)
        {
            return DbUtil.GetStringBySql("select value from sys_sysEnum where sysId={0} and code={1} and name={2}", sysId, code, name) ?? string.Empty;
        }

        /// <summary>
        /// The name of the district with that code, "" when there is none.
        /// </summary>
        public string GetAddressByAddrCode(int sysId, string code)
        {
            return DbUtil.GetStringBySql("select district from sys_sysDistrict where sysId={0} and code={1}", sysId, code ?? "") ?? string.Empty;
        }

        /// <summary>
        /// The code of the province (or city) of that name, "" when there is none.
        /// </summary>
        public string GetAddressCodeByAddressName(int sysId, string name, bool isProvince)
        {
            string where = isProvince ? "ifnull(parent,'')=''" : "ifnull(parent,'')<>''";
            return DbUtil.GetStringBySql("select code from sys_sysDistrict where sysId={0} and district={1} and " + where, sysId, name ?? "") ?? string.Empty;
        }

        /// <summary>
        /// The id of the shop's freight template with that platform key, "" when there is none.
        /// </summary>
        public string GetShipTplIdByKey(int shopId, string key)
        {
            return DbUtil.GetStringBySql("select id from sys_shipTpl where shopId={0} and code={1}", shopId, key ?? "") ?? string.Empty;
        }

        /// <summary>
        /// The shop category with that platform key, null when there is none.
        /// </summary>
        public Entity GetShopSortIdByKey(string key, int shopId)
        {
            return new Entity("sys_shopSort").GetFirstByWhere("shopId={0} and keys={1}", shopId, key);
        }

        /// <summary>
        /// The id of the platform's category with that key, "" when there is none.
        /// </summary>
        public string GetSortIdByKey(int sysId, string sortKey)
        {
            return DbUtil.GetStringBySql("select id from sys_sysSort where sysId={0} and keys={1}", sysId, sortKey ?? "") ?? string.Empty;
        }

        /// <summary>
        /// The properties of the category with that key.
        /// </summary>
        public DataTable GetPropertyBySortKey(string sortKey, int sysId)
        {
            return DbUtil.FindDtBySql("select p.* from sys_sysProperty p inner join sys_sysSort s on s.id=p.sortId where s.keys={0} and s.sysId={1} order by p.id", sortKey ?? "", sysId);
        }

        /// <summary>
        /// The values of the properties of the category with that key; keys is the category's key,
        /// isSellPro that of the property.
        /// </summary>
        public DataTable GetPropertyValueBySortKey(string sortKey, int sysId)
        {
            return DbUtil.FindDtBySql(@"select v.id, v.propertyId, v.name, v.value, v.hasChildProperty, s.keys, p.isSellPro from sys_sysPropertyValue v
                inner join sys_sysSort s on s.id=v.sortId inner join sys_sysProperty p on p.id=v.propertyId where s.keys={0} and s.sysId={1} order by v.id", sortKey ?? "", sysId);
        }

        /// <summary>
        /// The properties of the category, each with the name of its parent property.
        /// </summary>
        public DataTable GetPropertyBySortId(string sortId, int sysId)
        {
            return DbUtil.FindDtBySql(@"select p.*, pp.name as parentName from sys_sysProperty p left join sys_sysProperty pp on pp.id=p.parentId
                where p.sortId={0} and p.sysId={1} order by p.id", DataConvert.ToInt(sortId), sysId);
        }

        /// <summary>
        /// Whether the property has values to choose from.
        /// </summary>
        public bool PropertyHasChildProperty(string propertyId)
        {
            return new Entity("sys_sysPropertyValue").CountByWhere("propertyId={0}", DataConvert.ToInt(propertyId)) > 0;
        }

        /// <summary>
        /// The property of the category that has the value, "" when there is none.
        /// </summary>
        public string GetPropertyFinalValue(int sysId, string sortId, string value)
        {
            return FinalProperty("", sysId, sortId, value);
        }

        /// <summary>
        /// The property with that key of the category that has the value, "" when there is none.
        /// </summary>
        public string GetPropertyFinalValue(int sysId, string sortId, string value, string key)
        {
            return FinalProperty(" and p.keys={3}", sysId, sortId, value, key);
        }

        /// <summary>
        /// The same, among the child properties that the parent's value parentValue opens.
        /// </summary>
        public string GetPropertyFinalValueByParentValue(int sysId, string sortId, string value, string key, string parentValue)
        {
            return FinalProperty(" and p.keys={3} and p.parentPropertyValue={4}", sysId, sortId, value, key, parentValue);
        }

        private static string FinalProperty(string where, params object[] args)
        {
            args[1] = DataConvert.ToInt(args[1]);
            return DbUtil.GetStringBySql(@"select p.id from sys_sysProperty p inner join sys_sysPropertyValue v on v.propertyId=p.id
                where p.sysId={0} and p.sortId={1} and v.value={2}" + where + " order by p.id limit 1", args) ?? string.Empty;
        }
        #endregion

        #region product packages
        /// <summary>
        /// The shops whose products a package's database file holds.
        /// </summary>
        public IList<int> FindShopsInSDFFile(string dbFileName)
        {
            List<int> shops = new List<int>();
            using (SqlCeConnection conn = new SqlCeConnection("Data Source=" + dbFileName))
            {
                conn.Open();
                using (SqlCeCommand cmd = new SqlCeCommand("select distinct shopId from sp_item order by shopId", conn))
                using (SqlCeDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        shops.Add(DataConvert.ToInt(reader.GetValue(0)));
                    }
                }
            }
            return shops;
        }
        #endregion
    }
}
