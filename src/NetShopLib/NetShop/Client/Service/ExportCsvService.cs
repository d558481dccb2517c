using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using CommonUtil;
using DataUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Reads the products to export to the platforms' CSV files, with their parts turned into the
    /// platforms' keys; and copies product tables into the database file of a product package.
    /// </summary>
    public class ExportCsvService : BaseService
    {
        /// <summary>
        /// The program's database, the source of a package.
        /// </summary>
        public SqlCeConnection srcConnection;

        /// <summary>
        /// The package's new database file.
        /// </summary>
        public SqlCeConnection destConnection;

        public ExportCsvService()
        {
        }

        /// <summary>
        /// Creates the package's database file sdfFileName and opens it beside the program's own
        /// database; CopyTable then copies the rows of productIds into it.
        /// </summary>
        public ExportCsvService(string[] productIds, string sdfFileName, string dbPassword)
        {
            string destConn = "Data Source=" + sdfFileName + ";Password=" + dbPassword;
            using (SqlCeEngine engine = new SqlCeEngine(destConn))
            {
                engine.CreateDatabase();
            }
            srcConnection = new SqlCeConnection("Data Source=" + AppConfig.SqlServerCe_Conn);
            srcConnection.Open();
            destConnection = new SqlCeConnection(destConn);
            destConnection.Open();
        }

        #region product package
        /// <summary>
        /// Creates table tableName in the package's database with the columns that sql selects
        /// from the program's database, and copies the selected rows into it.
        /// </summary>
        public void CopyTable(string sql, string tableName)
        {
            using (SqlCeCommand select = new SqlCeCommand(sql, srcConnection))
            using (SqlCeDataReader reader = select.ExecuteReader())
            {
                List<string> columns = new List<string>();
                List<string> definitions = new List<string>();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    columns.Add("[" + reader.GetName(i) + "]");
                    definitions.Add("[" + reader.GetName(i) + "] " + reader.GetDataTypeName(i));
                }
                using (SqlCeCommand create = new SqlCeCommand("create table [" + tableName + "] (" + string.Join(", ", definitions) + ")", destConnection))
                {
                    create.ExecuteNonQuery();
                }
                string insert = "insert into [" + tableName + "] (" + string.Join(", ", columns) + ") values ("
                    + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
                while (reader.Read())
                {
                    using (SqlCeCommand cmd = new SqlCeCommand(insert, destConnection))
                    {
                        for (int i = 0; i < columns.Count; i++)
                        {
                            cmd.Parameters.AddWithValue("@p" + i, reader.GetValue(i));
                        }
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
        #endregion

        #region products
        private const string ProductColumns = @"select i.id, i.shopId, i.name, i.code, i.onLineKey, i.newOrOld, i.province, i.city, i.photo, i.sellType, i.price, i.priceRise,
            i.nums, i.limitNums, i.validDate, i.shipWay, i.useShipTpl, i.shipTplId, i.shipSlow, i.shipFast, i.shipEMS, i.onSell, i.onSellDate, i.onSellHour,
            i.onSellMin, i.payType, i.isRmd, i.isReturn, i.isTicket, i.isRepair, i.isAutoPub, i.discount, i.subStock, i.size, i.weight, c.content,
            case when i.sysId={0} then i.spSortId else (select s.sysSortId from sp_sysSort s where s.itemId=i.id and s.sysId={0}) end as spSortId
            from sp_item i left join sp_itemContent c on c.itemId=i.id";

        /// <summary>
        /// The products with those ids (joined by commas) with their description; spSortId is
        /// their category on platform sysId (empty when they have none there).
        /// </summary>
        public DataTable GetProductDtBySysAndPrdId(int sysId, string ids)
        {
            return DbUtil.FindDtBySql(ProductColumns + " where i.id in (" + IdList(ids) + ") order by i.id", sysId);
        }

        /// <summary>
        /// The products of the shops (ids joined by commas), as GetProductDtBySysAndPrdId.
        /// </summary>
        public DataTable GetProductDtBySysAndShopId(int sysId, string shopIds)
        {
            return DbUtil.FindDtBySql(ProductColumns + " where i.shopId in (" + IdList(shopIds) + ") and i.isTmp=0 and i.isDelete=0 order by i.id", sysId);
        }

        private static string IdList(string ids)
        {
            string list = string.Join(",", (ids ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => DataConvert.ToInt(s)));
            return list.Length == 0 ? "0" : list;
        }

        /// <summary>
        /// The dictionary entries of that code, each with its name also as enumitemname.
        /// </summary>
        public new DataTable GetEnumDt(string code, int sysId)
        {
            return DbUtil.FindDtBySql("select *, name as enumitemname from sys_sysEnum where code={0} and sysId={1} order by id", code, sysId);
        }

        /// <summary>
        /// The platform's key of the category.
        /// </summary>
        public string GetSortKeyBySortId(string sortId, int sysId)
        {
            return DbUtil.GetStringBySql("select keys from sys_sysSort where id={0} and sysId={1}", DataConvert.ToInt(sortId), sysId) ?? string.Empty;
        }

        /// <summary>
        /// The platform keys of the product's shop categories: for Paipai the bit mask of their
        /// keys in 10 hex digits (key n is bit n; "" when there are none), for the others the keys
        /// wrapped in commas (",k1,k2,"; "," when there are none).
        /// </summary>
        public string GetKeyInshopByPrdId(string itemId, int sysId)
        {
            string sortIds = DbUtil.GetStringBySql("select shopSortIds from sp_item where id={0}", DataConvert.ToInt(itemId));
            List<string> keys = new List<string>();
            foreach (string id in (sortIds ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string key = DbUtil.GetStringBySql("select keys from sys_shopSort where id={0}", DataConvert.ToInt(id));
                if (!string.IsNullOrEmpty(key))
                {
                    keys.Add(key);
                }
            }
            if (sysId != (int)NetShopEngine.SysInfoEnum.Paipai)
            {
                return "," + string.Concat(keys.Select(k => k + ","));
            }
            long mask = 0;
            foreach (string key in keys)
            {
                int bit = DataConvert.ToInt(key);
                if (bit > 0 && bit <= 40)
                {
                    mask |= 1L << (bit - 1);
                }
            }
            return mask == 0 ? string.Empty : mask.ToString("x10");
        }

        /// <summary>
        /// The name of the district with that code; the code itself when there is none.
        /// </summary>
        public string GetAddressByCodeAndSysId(string code, int sysId)
        {
            return DbUtil.GetStringBySql("select district from sys_sysDistrict where sysId={0} and code={1}", sysId, code ?? "") ?? code;
        }

        /// <summary>
        /// The platform's key of the freight template, "" when there is none.
        /// </summary>
        public string GetShipTplCodeById(string id)
        {
            return DbUtil.GetStringBySql("select code from sys_shipTpl where id={0}", DataConvert.ToInt(id)) ?? string.Empty;
        }
        #endregion

        #region parts of a product
        public DataTable GetSellPropByPrdId(string itemId, int sysId)
        {
            return DbUtil.FindDtBySql("select * from sp_sellProperty where itemId={0} order by id", DataConvert.ToInt(itemId));
        }

        /// <summary>
        /// The platform's key ("pid:vid") of a category property value.
        /// </summary>
        public string GetPropValueById(string valueId)
        {
            return DbUtil.GetStringBySql("select value from sys_sysPropertyValue where id={0}", DataConvert.ToInt(valueId)) ?? string.Empty;
        }

        public DataTable GetFoodSecurityByPrdId(string itemId, int sysId)
        {
            return DbUtil.FindDtBySql("select * from sp_foodSecurity where itemId={0} order by id", DataConvert.ToInt(itemId));
        }

        /// <summary>
        /// The product's property values (sell-property names and pictures aside) with their
        /// category property: pid its id, pname its name, levels its depth (1 at the top).
        /// </summary>
        public IList<EntityCustom> GetPropertyByPrdId(string itemId)
        {
            IList<EntityCustom> list = DbUtil.FindBySql(@"select sp.id, sp.propertyId as pid, sp.name, sp.value, sp.isSellPro as issellpro, p.name as pname, p.keys,
                p.valueType, p.parentId, p.parentPropertyValue from sp_property sp left join sys_sysProperty p on p.id=sp.propertyId
                where sp.itemId={0} and not (sp.isSellPro=1 and p.valueType in (2,3)) order by sp.id", DataConvert.ToInt(itemId));
            foreach (EntityCustom e in list)
            {
                e["levels"] = GetPropertyAllTopLevelProperty(e.GetString("pid")).Count + 1;
            }
            return list;
        }

        /// <summary>
        /// The ancestors of the category property, its parent first and the top one last.
        /// </summary>
        public IList<EntityCustom> GetPropertyAllTopLevelProperty(string pid)
        {
            List<EntityCustom> ancestors = new List<EntityCustom>();
            int parentId = DbUtil.GetIntBySql("select parentId from sys_sysProperty where id={0}", DataConvert.ToInt(pid));
            while (parentId > 0 && ancestors.Count < 20)
            {
                IList<EntityCustom> rows = DbUtil.FindBySql("select * from sys_sysProperty where id={0}", parentId);
                if (rows.Count == 0)
                {
                    break;
                }
                ancestors.Add(rows[0]);
                parentId = rows[0].GetInt("parentId");
            }
            return ancestors;
        }

        /// <summary>
        /// The seller's own names of sell-property values (text-type sell properties).
        /// </summary>
        public IList<EntityCustom> GetCustomPropByPrdId(string itemId)
        {
            return SellPropertiesOfType(itemId, 2);
        }

        /// <summary>
        /// The pictures of sell-property values (picture-type sell properties): name is the
        /// picture's path.
        /// </summary>
        public IList<EntityCustom> GetCustomColorByPrdId(string itemId)
        {
            return SellPropertiesOfType(itemId, 3);
        }

        private static IList<EntityCustom> SellPropertiesOfType(string itemId, int valueType)
        {
            return DbUtil.FindBySql(@"select sp.id, sp.name, p.keys, p.parentPropertyValue from sp_property sp inner join sys_sysProperty p on p.id=sp.propertyId
                where sp.itemId={0} and sp.isSellPro=1 and p.valueType={1} order by sp.id", DataConvert.ToInt(itemId), valueType);
        }

        /// <summary>
        /// The product's property values (Paipai).
        /// </summary>
        public IList<Entity> GetPropertyByPrdId(string itemId, int sysId)
        {
            return new Entity("sp_property").FindByWhere("itemId={0} order by id", DataConvert.ToInt(itemId));
        }

        /// <summary>
        /// The category property, with the name of its parent property as parentName.
        /// </summary>
        public Entity GetPropertyEntityById(string propertyId)
        {
            IList<EntityCustom> rows = DbUtil.FindBySql("select p.*, pp.name as parentName from sys_sysProperty p left join sys_sysProperty pp on pp.id=p.parentId where p.id={0}", DataConvert.ToInt(propertyId));
            return rows.Count == 0 ? null : rows[0];
        }

        public IList<Entity> GetPropertyByPrdIdAndPropertyId(string itemId, string propertyId)
        {
            return new Entity("sp_property").FindByWhere("itemId={0} and propertyId={1} order by id", DataConvert.ToInt(itemId), DataConvert.ToInt(propertyId));
        }
        #endregion
    }
}
