using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Reads and saves a product and its parts, and records each change of a product for the later
    /// sync with its platform (sp_listOperation). A product of a shop is a row of sp_item; a
    /// template is a row with isTmp=1, so an id alone finds either and isTmp only tells which one
    /// the caller means. The parts are rows keyed by itemId. The merchant's own products (the
    /// catalogue that products are made from) are the cp_item rows.
    /// </summary>
    public class ProductBase : BaseService
    {
        /// <summary>
        /// The tables that hold the parts of a product, each row keyed by itemId.
        /// </summary>
        internal static readonly string[] PartTables = new[] { "sp_itemContent", "sp_property", "sp_sellProperty", "sp_sysSort", "sp_customProperty", "sp_customPropertyValue", "sp_pictures", "sp_foodSecurity" }
            .Concat(NetShop.BLL.Model.Amazon.AmazonItemParts.Tables).Concat(NetShop.DAL.QQ.QQItemDal.Tables).ToArray();

        #region product and parts
        /// <summary>
        /// The product or template row, null when there is none of that kind.
        /// </summary>
        public Entity GetPrdOrTmpInfo(bool isTmp, int itemId)
        {
            return new Entity("sp_item").GetFirstByWhere("id={0} and isTmp={1}", itemId, isTmp ? 1 : 0);
        }

        public DataTable GetSysSortBySortId(int sortId, int sysId)
        {
            return DbUtil.FindDtBySql("select * from sys_sysSort where id={0} and sysId={1}", sortId, sysId);
        }

        /// <summary>
        /// The description of the product, "" when it has none.
        /// </summary>
        public string GetContent(bool isTmp, int itemId)
        {
            return DbUtil.GetStringBySql("select content from sp_itemContent where itemId={0}", itemId) ?? "";
        }

        /// <summary>
        /// The sell properties (isSellProperty) or the other properties of the product.
        /// </summary>
        public DataTable GetProperty(bool isTmp, int itemId, bool isSellProperty)
        {
            return DbUtil.FindDtBySql("select * from sp_property where itemId={0} and isSellPro={1} order by id", itemId, isSellProperty ? 1 : 0);
        }

        /// <summary>
        /// The sell-property combinations (SKUs) of the product: colour and size with their price and stock.
        /// </summary>
        public DataTable GetSellProperty(bool isTmp, int itemId)
        {
            return DbUtil.FindDtBySql("select * from sp_sellProperty where itemId={0} order by id", itemId);
        }

        public DataTable GetCustomPropertyValue(bool isTmp, int itemId)
        {
            return DbUtil.FindDtBySql("select * from sp_customPropertyValue where itemId={0} order by id", itemId);
        }

        /// <summary>
        /// The product's category on platform sysId: its own category when it belongs to that
        /// platform, otherwise the one recorded for that platform; 0 when there is none.
        /// </summary>
        public int GetSortId(bool isTmp, int itemId, int sysId)
        {
            Entity item = new Entity("sp_item").FindByKey(itemId);
            if (item == null)
            {
                return 0;
            }
            if (item.GetInt("sysId") == sysId)
            {
                return item.GetInt("spSortId");
            }
            return DbUtil.GetIntBySql("select sysSortId from sp_sysSort where itemId={0} and sysId={1}", itemId, sysId);
        }

        public IList<Entity> GetLstEntPictures(bool isTmp, int itemId)
        {
            return new Entity("sp_pictures").FindByWhere("itemId={0} order by picIndex", itemId);
        }

        /// <summary>
        /// Saves the description of the product.
        /// </summary>
        public void InsertContent(bool isTmp, int itemId, Entity entity, string content)
        {
            SaveContent(DbHelperFactory.GetDbHelper(), itemId, content);
        }

        /// <summary>
        /// Saves the description of the product row entity, inside the caller's transaction.
        /// </summary>
        public void UpdateContent(IDbHelper dbHelper, bool isTmp, Entity entity, string content)
        {
            SaveContent(dbHelper, entity.GetInt("id"), content);
        }

        internal static void SaveContent(IDbHelper dbHelper, int itemId, string content)
        {
            Entity e = new Entity("sp_itemContent", dbHelper).GetFirstByWhere("itemId={0}", itemId) ?? new Entity("sp_itemContent", dbHelper);
            e["itemId"] = itemId;
            e["content"] = content;
            e.InsertOrUpdateByKey();
        }

        /// <summary>
        /// Saves the food-safety values that entity holds for the product.
        /// </summary>
        public void UpdateFood(IDbHelper dbHelper, bool isTmp, Entity entity, int itemid)
        {
            Entity e = new Entity("sp_foodSecurity", dbHelper).GetFirstByWhere("itemId={0}", itemid) ?? new Entity("sp_foodSecurity", dbHelper);
            foreach (Field f in entity.Fields)
            {
                if (!string.Equals(f.FieldName, "id", StringComparison.OrdinalIgnoreCase))
                {
                    e[f.FieldName] = f.FieldValue;
                }
            }
            e["itemId"] = itemid;
            e.InsertOrUpdateByKey();
        }

        /// <summary>
        /// Writes the product's shop categories: ids and names joined by commas in the same order.
        /// A key of -1 or no entry means no category.
        /// </summary>
        internal static void SetShopSorts(Entity item, Dictionary<int, string> dicShopSortIdAndName)
        {
            if (dicShopSortIdAndName == null || dicShopSortIdAndName.Count == 0 || dicShopSortIdAndName.ContainsKey(-1))
            {
                item["shopSortIds"] = null;
                item["shopSortNames"] = null;
                return;
            }
            item["shopSortIds"] = string.Join(",", dicShopSortIdAndName.Keys);
            item["shopSortNames"] = string.Join(",", dicShopSortIdAndName.Values);
        }

        /// <summary>
        /// Replaces the product's pictures, stored relative to the program's folder: a picture
        /// from elsewhere is copied under the program's picture folder, where the download puts its own.
        /// </summary>
        internal static void SavePictures(IDbHelper dbHelper, int itemId, List<PictureInfo> lstPictureInfo)
        {
            new Entity("sp_pictures", dbHelper).DeleteByWhere("itemId={0}", itemId);
            string startup = System.Windows.Forms.Application.StartupPath + "\\";
            Entity item = new Entity("sp_item", dbHelper).FindByKey(itemId);
            string folder = "pic\\" + item.GetString("sszgUserName") + "\\" + item.GetInt("shopId") + "\\productMainPic\\" + itemId + "\\";
            foreach (PictureInfo pic in lstPictureInfo)
            {
                string path = pic.FullPath;
                if (!path.StartsWith(startup))
                {
                    Directory.CreateDirectory(startup + folder);
                    path = startup + folder + Guid.NewGuid() + Path.GetExtension(path);
                    File.Copy(pic.FullPath, path);
                }
                Entity e = new Entity("sp_pictures", dbHelper);
                e["itemId"] = itemId;
                e["localPath"] = path.Replace(startup, string.Empty);
                e["keys"] = pic.PicKey;
                e["picIndex"] = pic.PicIndex;
                e.Insert();
            }
        }

        /// <summary>
        /// Copies the rows of a product's part to another product.
        /// </summary>
        internal static void InsertCopies(IDbHelper dbHelper, string table, IEnumerable<Entity> rows, int toItemId)
        {
            if (rows == null)
            {
                return;
            }
            foreach (Entity row in rows)
            {
                Entity e = new Entity(table, dbHelper);
                foreach (Field f in row.Fields)
                {
                    if (!string.Equals(f.FieldName, "id", StringComparison.OrdinalIgnoreCase))
                    {
                        e[f.FieldName] = f.FieldValue;
                    }
                }
                e["itemId"] = toItemId;
                e.Insert();
            }
        }

        /// <summary>
        /// Copies every part of a product (description, properties, pictures, ...) to another product.
        /// </summary>
        internal static void CopyItemParts(IDbHelper dbHelper, int fromItemId, int toItemId)
        {
            foreach (string table in PartTables)
            {
                InsertCopies(dbHelper, table, new Entity(table, dbHelper).FindByWhere("itemId={0}", fromItemId), toItemId);
            }
        }

        /// <summary>
        /// Removes a product with all its parts and its operations.
        /// </summary>
        internal static void DeleteItemRows(IDbHelper dbHelper, int itemId)
        {
            foreach (string table in PartTables)
            {
                new Entity(table, dbHelper).DeleteByWhere("itemId={0}", itemId);
            }
            new Entity("sp_listOperation", dbHelper).DeleteByWhere("itemId={0}", itemId);
            new Entity("sp_item", dbHelper).DeleteByWhere("id={0}", itemId);
        }
        #endregion

        #region operations for the sync
        /// <summary>
        /// Records a change of a Taobao (or other platform's) product for the sync.
        /// </summary>
        public void SaveItemOperation(IDbHelper dbHelper, int itemId, ListOperationEnum listOperationEnum)
        {
            SaveOperation(dbHelper, itemId, listOperationEnum, null);
        }

        public void SaveItemOperation(IDbHelper dbHelper, Entity sp_item, ListOperationEnum listOperationEnum)
        {
            SaveOperation(dbHelper, sp_item.GetInt("id"), listOperationEnum, null);
        }

        /// <summary>
        /// Records a change of an Amazon product; dataPart tells which part of its data changed.
        /// </summary>
        public void SaveAmazonItemOperation(IDbHelper dbHelper, int itemId, ListOperationEnum listOperationEnum, string dataPart)
        {
            SaveOperation(dbHelper, itemId, listOperationEnum, dataPart);
        }

        /// <summary>
        /// Records a change of a QQ buy product. Its products are sent by group, so the change is
        /// recorded on the group's head product.
        /// </summary>
        public void SaveQQBuyOperation(IDbHelper dbHelper, int itemId, ListOperationEnum listOperationEnum)
        {
            Entity item = new Entity("sp_item", dbHelper).FindByKey(itemId);
            if (item != null && item.GetInt("parentId") > 0)
            {
                itemId = item.GetInt("parentId");
            }
            SaveOperation(dbHelper, itemId, listOperationEnum, null);
        }

        public void SaveQQBuyItemOperation(IDbHelper dbHelper, Entity sp_item, ListOperationEnum listOperationEnum)
        {
            SaveQQBuyOperation(dbHelper, sp_item.GetInt("id"), listOperationEnum);
        }

        /// <summary>
        /// One unsent row per product and kind of change: a repeated change only renews its time.
        /// Templates and the products of the local shop are never sent, so nothing is recorded.
        /// </summary>
        private static void SaveOperation(IDbHelper dbHelper, int itemId, ListOperationEnum listOperationEnum, string dataPart)
        {
            if (listOperationEnum == ListOperationEnum.不处理)
            {
                return;
            }
            Entity item = new Entity("sp_item", dbHelper).FindByKey(itemId);
            if (item == null || item.GetInt("isTmp") == 1 || item.GetInt("sysId") == LocalShopSysId)
            {
                return;
            }
            Entity op = new Entity("sp_listOperation", dbHelper).GetFirstByWhere("itemId={0} and operationType={1} and isUpload=0", itemId, (int)listOperationEnum)
                ?? new Entity("sp_listOperation", dbHelper);
            op["shopId"] = item.GetInt("shopId");
            op["itemId"] = itemId;
            op["operationType"] = (int)listOperationEnum;
            op["isUpload"] = 0;
            op["dataPart"] = dataPart;
            op["modifyTime"] = DateTime.Now;
            op.InsertOrUpdateByKey();
        }
        #endregion

        #region category properties
        /// <summary>
        /// The name of a category property (sys_sysProperty).
        /// </summary>
        public string GetPropertyName(int? propertyId)
        {
            return DbUtil.GetStringBySql("select name from sys_sysProperty where id={0}", propertyId ?? 0);
        }

        /// <summary>
        /// The platform's key of a category property.
        /// </summary>
        public string GetPropertyKey(int? propertyId)
        {
            return DbUtil.GetStringBySql("select keys from sys_sysProperty where id={0}", propertyId ?? 0);
        }

        /// <summary>
        /// How a property is filled in (text box, list, ...).
        /// </summary>
        public int GetPropertyType(int? propertyId)
        {
            return DbUtil.GetIntBySql("select valueType from sys_sysProperty where id={0}", propertyId ?? 0);
        }

        /// <summary>
        /// The platform's key of the property value of that name in the category.
        /// </summary>
        public string GetPropertyName(string value, int sortId)
        {
            return DbUtil.GetStringBySql("select keys from sys_sysProperty where sortId={0} and name={1}", sortId, value);
        }

        /// <summary>
        /// The value of the property that has the key in the category.
        /// </summary>
        public string GetPropertyId(string keys, int sortId)
        {
            return DbUtil.GetStringBySql("select value from sys_sysProperty where sortId={0} and keys={1}", sortId, keys);
        }

        /// <summary>
        /// The names of the child properties of a property, joined by commas.
        /// </summary>
        public string GetpropertyByParentId(int parentId, int sortId)
        {
            DataTable dt = DbUtil.FindDtBySql("select name from sys_sysProperty where parentId={0} and sortId={1} order by id", parentId, sortId);
            return string.Join(",", dt.Rows.Cast<DataRow>().Select(r => DataConvert.ToString(r["name"])));
        }
        #endregion

        #region colour and size of a product
        /// <summary>
        /// The colours saved for the product.
        /// </summary>
        public IList<Entity> GetOldProductColor(int spItemId)
        {
            return new Entity("sp_property").FindByWhere("itemId={0} and isSellPro=1 and name like '%颜色%' order by id", spItemId);
        }

        /// <summary>
        /// The sizes (the sell properties other than colour) saved for the product.
        /// </summary>
        public IList<Entity> GetOldProductSize(int spItemId)
        {
            return new Entity("sp_property").FindByWhere("itemId={0} and isSellPro=1 and name not like '%颜色%' order by id", spItemId);
        }

        /// <summary>
        /// The sizes that the product's category offers.
        /// </summary>
        public IList<Entity> GetNewProductSize(int spItemId)
        {
            return new Entity("sys_sysProperty").FindByWhere("isSellPro=1 and name not like '%颜色%' and sortId=(select spSortId from sp_item where id={0}) order by id", spItemId);
        }

        /// <summary>
        /// Replaces the product's colours and sizes; false when the save fails.
        /// </summary>
        public bool SaveChangeProductSellProperty(IList<Entity> colorEntityList, IList<Entity> sizeEntityList, int spItemId)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                new Entity("sp_property", helper).DeleteByWhere("itemId={0} and isSellPro=1", spItemId);
                List<Entity> rows = colorEntityList.Concat(sizeEntityList).ToList();
                foreach (Entity e in rows)
                {
                    e["isSellPro"] = 1;
                }
                InsertCopies(helper, "sp_property", rows, spItemId);
                SaveItemOperation(helper, spItemId, ListOperationEnum.Edit);
                helper.Commit();
                return true;
            }
            catch (Exception ex)
            {
                helper.Rollback();
                Log.WriteLog(ex);
                return false;
            }
        }

        /// <summary>
        /// The row of the product's colour of that name, 0 when the product has no such colour.
        /// </summary>
        public int GetColorValueId(int itemId, string colorName)
        {
            return DbUtil.GetIntBySql("select id from sp_property where itemId={0} and isSellPro=1 and name like '%颜色%' and value={1}", itemId, colorName);
        }

        /// <summary>
        /// The message when the product's price lies outside the prices of its SKUs (Taobao refuses
        /// such a product), "" when it is fine.
        /// </summary>
        public string CheckTaobaoSellProperty(decimal prdPrice, int itemId)
        {
            DataTable dt = GetSellProperty(false, itemId);
            if (dt.Rows.Count == 0)
            {
                return "";
            }
            decimal min = dt.Rows.Cast<DataRow>().Min(r => DataConvert.ToDecimal(r["price"]));
            decimal max = dt.Rows.Cast<DataRow>().Max(r => DataConvert.ToDecimal(r["price"]));
            if (prdPrice < min || prdPrice > max)
            {
                return "商品价格必须在销售属性价格" + min + "到" + max + "之间";
            }
            return "";
        }
        #endregion

        #region merchant products (cp_item)
        /// <summary>
        /// The sell properties of the merchant product with that seller code.
        /// </summary>
        public List<string> GetCpItemProperty(string productNum)
        {
            DataTable dt = DbUtil.FindDtBySql("select p.value from cp_itemSellPro p inner join cp_item c on p.cpItemId=c.id where c.code={0} order by p.id", productNum);
            return dt.Rows.Cast<DataRow>().Select(r => DataConvert.ToString(r["value"])).ToList();
        }

        /// <summary>
        /// Whether the seller code exists in the shop under that category.
        /// </summary>
        public bool ChecIfCodeExists(int sortId, string code, int shopId)
        {
            return new Entity("cp_item").CountByWhere("sortId={0} and code={1} and shopId={2}", sortId, code, shopId) > 0;
        }

        /// <summary>
        /// The seller codes of the shop's merchant products in the category.
        /// </summary>
        public DataTable GetAllProductNum(int sortId, int shopId)
        {
            return DbUtil.FindDtBySql("select id, code, name from cp_item where sortId={0} and shopId={1} order by code", sortId, shopId);
        }

        public Entity GetCpItemById(int cpItemId)
        {
            return new Entity("cp_item").FindByKey(cpItemId);
        }

        public List<PictureInfo> GetPicInfoList(int cpItemId)
        {
            return GetCpItemPicByCpItemId(cpItemId).Select(e => new PictureInfo
            {
                Id = e.GetInt("id"),
                FullPath = System.Windows.Forms.Application.StartupPath + "\\" + e.GetString("localPath"),
                PicKey = e.GetLong("keys"),
                PicIndex = e.GetInt("picIndex")
            }).ToList();
        }

        public IList<Entity> GetCpItemPicByCpItemId(int cpItemId)
        {
            return new Entity("cp_itemPic").FindByWhere("cpItemId={0} order by picIndex", cpItemId);
        }

        public IList<Entity> GetCpItemSellProByCpItemId(int cpItemId)
        {
            return new Entity("cp_itemSellPro").FindByWhere("cpItemId={0} order by id", cpItemId);
        }

        /// <summary>
        /// Replaces the sell properties of the merchant products that the rows belong to.
        /// </summary>
        public void SaveCpItemSellProperty(List<Entity> entityList)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                foreach (int cpItemId in entityList.Select(e => e.GetInt("cpItemId")).Distinct())
                {
                    new Entity("cp_itemSellPro", helper).DeleteByWhere("cpItemId={0}", cpItemId);
                }
                foreach (Entity e in entityList)
                {
                    Entity row = new Entity("cp_itemSellPro", helper);
                    row["cpItemId"] = e.GetInt("cpItemId");
                    row["name"] = e["name"];
                    row["value"] = e["value"];
                    row.Insert();
                }
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Saves a merchant product (made from a Tmall product) and returns its id.
        /// </summary>
        public int SaveTmallItem(Entity entity)
        {
            Entity row = new Entity("cp_item");
            foreach (Field f in entity.Fields)
            {
                row[f.FieldName] = f.FieldValue;
            }
            row.InsertOrUpdateByKey();
            return row.GetInt("id");
        }

        /// <summary>
        /// Replaces the pictures of a merchant product.
        /// </summary>
        public void SaveCpItemPicList(List<PictureInfo> picList, int cpItemId, int shopId)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                new Entity("cp_itemPic", helper).DeleteByWhere("cpItemId={0}", cpItemId);
                string startup = System.Windows.Forms.Application.StartupPath + "\\";
                foreach (PictureInfo pic in picList)
                {
                    Entity e = new Entity("cp_itemPic", helper);
                    e["cpItemId"] = cpItemId;
                    e["shopId"] = shopId;
                    e["localPath"] = (pic.FullPath ?? "").Replace(startup, string.Empty);
                    e["keys"] = pic.PicKey;
                    e["picIndex"] = pic.PicIndex;
                    e.Insert();
                }
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }
        #endregion

        #region Tmall products and brands (downloaded with the shop)
        /// <summary>
        /// The shop's Tmall products whose name holds the key words.
        /// </summary>
        public DataTable GetTmallProductsByKeyWords(int sortId, string keyWords, int shopId)
        {
            return DbUtil.FindDtBySql("select * from sys_tmallProduct where shopId={0} and name like '%{1}%' order by id", shopId, keyWords ?? "");
        }

        public DataTable GetbrandByShopId(int shopId)
        {
            return DbUtil.FindDtBySql("select * from sys_tmallBrand where shopId={0} order by id", shopId);
        }

        public DataTable GetProductByShopId(int shopId)
        {
            return DbUtil.FindDtBySql("select * from sys_tmallProduct where shopId={0} order by id", shopId);
        }

        /// <summary>
        /// Whether the Taobao shop is a Tmall shop: only those have Tmall brands.
        /// </summary>
        public bool GetTaobaoShopType(int shopId)
        {
            return DbUtil.GetIntBySql("select count(*) from sys_tmallBrand where shopId={0}", shopId) > 0;
        }
        #endregion

        #region templates of a shop
        private const string ShopTemplates = "select id, name, code, price, modifyDate from sp_item where shopId={0} and isTmp=1 and isDelete=0";

        public DataTable GetTmpByShopId(int shopId)
        {
            return DbUtil.FindDtBySql(ShopTemplates + " order by modifyDate desc", shopId);
        }

        public DataTable GetTmpByShopIdAndTmpName(int shopId, string tmpName)
        {
            return DbUtil.FindDtBySql(ShopTemplates + " and name like '%{1}%' order by modifyDate desc", shopId, tmpName ?? "");
        }

        /// <summary>
        /// The first topConut templates: the template tmpId first, then the last changed.
        /// </summary>
        public DataTable GetTmpByShopId(int shopId, string topConut, int tmpId)
        {
            return DbUtil.FindDtBySql(ShopTemplates + " order by (id={1}) desc, modifyDate desc limit {2}", shopId, tmpId, DataConvert.ToInt(topConut));
        }
        #endregion

        #region platform categories
        /// <summary>
        /// The categories of the platform that the user's products use, the most used first.
        /// </summary>
        public DataTable GetCommonSorts(int sysId)
        {
            return DbUtil.FindDtBySql(@"select s.id, s.name, s.keys, count(*) as useCount from sys_sysSort s inner join sp_item i on i.spSortId=s.id
                where s.sysId={0} and i.sszgUserName={1} and i.isDelete=0 group by s.id, s.name, s.keys order by useCount desc, s.id", sysId, UserName);
        }

        /// <summary>
        /// The category of platform targetSysId that matches a category of another platform: both
        /// stand in the same group of sys_prdSortRel. Null and 0 when there is none.
        /// </summary>
        public Entity GetEntSysSort(int sourceSysSortId, int targetSysId, out int targetSysSortId)
        {
            Entity target = new Entity("sys_sysSort").GetFirstByWhere(@"sysId={0} and id in (select r.prdSysSortId from sys_prdSortRel r
                where r.prdSortId in (select prdSortId from sys_prdSortRel where prdSysSortId={1}))", targetSysId, sourceSysSortId);
            targetSysSortId = target == null ? 0 : target.GetInt("id");
            return target;
        }

        public string GetSysSortKey(int sysSortId)
        {
            return DbUtil.GetStringBySql("select keys from sys_sysSort where id={0}", sysSortId);
        }

        public int GetSortIdByKeys(int keys, int sysId)
        {
            return DbUtil.GetIntBySql("select id from sys_sysSort where keys={0} and sysId={1}", keys.ToString(), sysId);
        }
        #endregion

        #region lookups of the product form
        /// <summary>
        /// The anti-counterfeit (FP) and warranty (BX) codes of the dictionary, keyed by the MD5 of
        /// their text.
        /// </summary>
        public Dictionary<string, string> GetDicFPAndBX()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            DataTable dt = DbUtil.FindDtBySql("select name, value from sys_sysEnum where code in ('FP','BX') order by id");
            using (MD5 md5 = MD5.Create())
            {
                foreach (DataRow row in dt.Rows)
                {
                    string key = Base16.Byte2Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(DataConvert.ToString(row["name"]))));
                    dic[key] = DataConvert.ToString(row["value"]);
                }
            }
            return dic;
        }

        /// <summary>
        /// The shop's after-sale templates (kept with the shop).
        /// </summary>
        public DataTable GetAfterSaleTemplate(int shopId)
        {
            return DbUtil.FindDtBySql("select * from sys_afterSaleTpl where shopId={0} order by id", shopId);
        }

        /// <summary>
        /// The shop's freight templates (kept with the shop).
        /// </summary>
        public DataTable GetShipTpl(int shopId)
        {
            return DbUtil.FindDtBySql("select * from sys_shipTpl where shopId={0} order by id", shopId);
        }

        /// <summary>
        /// Why the last upload of the product failed, "" when it did not.
        /// </summary>
        public string GetUploadFailMsg(int prdId)
        {
            return DbUtil.GetStringBySql("select uploadFailMsg from sys_uploadTaskDetail where uploadEntityId={0} order by modifyTime desc limit 1", prdId) ?? "";
        }

        /// <summary>
        /// How many products share the stock kcItemId.
        /// </summary>
        public int GetKcItemCount(int kcItemId)
        {
            return new Entity("sp_item").CountByWhere("kcItemId={0} and isDelete=0", kcItemId);
        }
        #endregion
    }
}
