using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The data of the product checks. A check covers the products of the user's shops (not
    /// templates, not in the recycle bin), all of them or those of a filter. Its results are kept
    /// per user: chk_sameName with chk_sameNameDetail (groups of products of a shop with the same
    /// name or seller code), chk_productPic (the state of each img tag of a description) and
    /// chk_productComplete (the required-field check, one row per product, keyed by the product
    /// id). checkType of a result: 0 a check of all products, 1 of chosen products.
    /// </summary>
    public class ProductCheckService : BaseService
    {
        #region the products a check covers
        /// <summary>
        /// The condition on sp_item of the products in the filter (all when it is empty); the
        /// values are added to args.
        /// </summary>
        private static string FiterWhere(IEnumerable<ProductFiterDTO> listFiter, List<object> args)
        {
            string where = "isTmp=0 and isDelete=0 and shopId in (select id from sys_shop where isDelete=0 and sszgUserName={" + args.Count + "})";
            args.Add(UserName);
            List<string> parts = new List<string>();
            foreach (ProductFiterDTO f in listFiter ?? new ProductFiterDTO[0])
            {
                parts.Add("(shopId={" + args.Count + "} and ({" + (args.Count + 1) + "}=0 or ','||shopSortIds||',' like '%,{" + (args.Count + 1) + "},%'))");
                args.Add(f.ShopId);
                args.Add(f.SortId);
            }
            if (parts.Count > 0)
            {
                where += " and (" + string.Join(" or ", parts) + ")";
            }
            return where;
        }

        /// <summary>
        /// The condition on sp_item of the user's products with the given ids.
        /// </summary>
        private static string IdsWhere(IEnumerable<int> ids, List<object> args)
        {
            string where = FiterWhere(null, args);
            return where + " and id in (" + InMarks(ids, args) + ")";
        }

        /// <summary>
        /// The marks of the values for an "in (...)" list; the values are added to args.
        /// </summary>
        protected static string InMarks<T>(IEnumerable<T> values, List<object> args)
        {
            List<string> marks = new List<string>();
            foreach (T v in values)
            {
                marks.Add("{" + args.Count + "}");
                args.Add(v);
            }
            return marks.Count == 0 ? "null" : string.Join(",", marks);
        }

        private static IList<int> ToIds(string ids)
        {
            return (ids ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(DataConvert.ToInt).ToList();
        }

        private static string Page(int pageIndex, int pageSize, List<object> args)
        {
            string page = " limit {" + args.Count + "} offset {" + (args.Count + 1) + "}";
            args.Add(pageSize);
            args.Add((pageIndex - 1) * pageSize);
            return page;
        }

        public int GetProductContentCount(IEnumerable<ProductFiterDTO> listFiter)
        {
            List<object> args = new List<object>();
            return new Entity("sp_item").CountByWhere(FiterWhere(listFiter, args), args.ToArray());
        }

        public int GetProductCompleteContentCount(IEnumerable<ProductFiterDTO> listFiter)
        {
            return GetProductContentCount(listFiter);
        }

        /// <summary>
        /// One page of the products in the filter with their descriptions (id, name, content).
        /// </summary>
        public DataTable GetProductContent(IEnumerable<ProductFiterDTO> listFiter, int pageIndex, int pageSize)
        {
            List<object> args = new List<object>();
            string where = FiterWhere(listFiter, args);
            return ProductContent(where + " order by id" + Page(pageIndex, pageSize, args), args);
        }

        /// <summary>
        /// The products with the given ids (joined by commas) with their descriptions.
        /// </summary>
        public DataTable GetProductContent(string ids)
        {
            List<object> args = new List<object>();
            return ProductContent(IdsWhere(ToIds(ids), args) + " order by id", args);
        }

        private static DataTable ProductContent(string where, List<object> args)
        {
            return DbUtil.FindDtBySql("select id, name, (select content from sp_itemContent c where c.itemId=sp_item.id) as content from sp_item where " + where, args.ToArray());
        }
        #endregion

        #region duplicates
        /// <summary>
        /// The products in the filter (id, name, code, shopId, crtDate, state), by shop and name.
        /// </summary>
        public DataTable GetSameNameData(IEnumerable<ProductFiterDTO> listFiter)
        {
            List<object> args = new List<object>();
            return DbUtil.FindDtBySql("select id, name, code, shopId, crtDate, state from sp_item where " + FiterWhere(listFiter, args)
                + " order by shopId, name, id", args.ToArray());
        }

        /// <summary>
        /// The products in the filter, one table per shop, by name; count: how many.
        /// </summary>
        public IList<DataTable> GetSameNameData(IEnumerable<ProductFiterDTO> listFiter, ref int count)
        {
            DataTable all = GetSameNameData(listFiter);
            count = all.Rows.Count;
            IList<DataTable> list = new List<DataTable>();
            foreach (IGrouping<int, DataRow> shop in all.Rows.Cast<DataRow>().GroupBy(r => DataConvert.ToInt(r["shopId"])))
            {
                DataTable dt = all.Clone();
                foreach (DataRow row in shop)
                {
                    dt.ImportRow(row);
                }
                list.Add(dt);
            }
            return list;
        }

        /// <summary>
        /// All the products of each chosen shop, one table per shop, by name: a duplicate of a
        /// chosen product may be any product of its shop.
        /// </summary>
        public IList<DataTable> GetSameNameData(IList<CheckFiterDTO> listDTO)
        {
            IList<DataTable> list = new List<DataTable>();
            foreach (CheckFiterDTO dto in listDTO)
            {
                list.Add(GetSameNameData(new[] { new ProductFiterDTO { ShopId = dto.ShopId } }));
            }
            return list;
        }

        /// <summary>
        /// Saves each table as one group of duplicates (chk_sameName, with its products in
        /// chk_sameNameDetail; column IsSameNameOrSameCode: 0 same name, 1 same seller code).
        /// </summary>
        public void InsertSameNameData(IList<DataTable> data, int checkType)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                foreach (DataTable dt in data)
                {
                    DataRow first = dt.Rows[0];
                    Entity group = new Entity("chk_sameName", helper);
                    group["checkType"] = checkType;
                    group["sameType"] = DataConvert.ToInt(first["IsSameNameOrSameCode"]);
                    group["shopId"] = first["shopId"];
                    group["name"] = first["name"];
                    group["code"] = first["code"];
                    group["crtDate"] = DateTime.Now;
                    int groupId = group.Insert();
                    foreach (DataRow row in dt.Rows)
                    {
                        Entity e = new Entity("chk_sameNameDetail", helper);
                        e["sameNameId"] = groupId;
                        e["productId"] = row["id"];
                        e.Insert();
                    }
                }
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }

        public void InsertSameNameData(IList<DataTable> data)
        {
            InsertSameNameData(data, 0);
        }
        #endregion

        #region description pictures
        /// <summary>
        /// Saves the checked pictures of each product (its earlier results are replaced); the
        /// place of a picture in its product's list is its index, from 1. The batch check's
        /// threads lock the list while they add to it (a stopped check saves while they may still
        /// run), so it is read under that lock.
        /// </summary>
        public bool SaveProductPicInfo(IEnumerable<IEnumerable<ProductCheckPicUrlDTO>> list)
        {
            List<IEnumerable<ProductCheckPicUrlDTO>> products;
            lock (list)
            {
                products = list.ToList();
            }
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                foreach (IEnumerable<ProductCheckPicUrlDTO> product in products)
                {
                    int picIndex = 0;
                    foreach (ProductCheckPicUrlDTO dto in product)
                    {
                        if (picIndex == 0)
                        {
                            new Entity("chk_productPic", helper).DeleteByWhere("productId={0}", dto.ProductId);
                        }
                        Entity e = new Entity("chk_productPic", helper);
                        e["productId"] = dto.ProductId;
                        e["productName"] = dto.ProductName;
                        e["picIndex"] = ++picIndex;
                        e["pictureState"] = dto.PictureState;
                        e["sszgUserName"] = UserName;
                        e.Insert();
                    }
                }
                helper.Commit();
                return true;
            }
            catch (Exception ex)
            {
                helper.Rollback();
                ExceptionLog.WriteLog(ex, "保存图片检测结果失败");
                return false;
            }
        }
        #endregion

        #region required fields
        /// <summary>
        /// One page of the products in the filter, with their descriptions, Amazon parts and
        /// pictures (product id: picture index, path).
        /// </summary>
        public void NewGetProductData(int pageIndex, int pageSize, IEnumerable<ProductFiterDTO> listFiter, ref IList<Entity> listPrd, ref IList<Entity> listPrdAttr,
            ref IList<Entity> amazon_sp_itemList, ref IList<Entity> amazon_sp_ItemWarrantyList, ref IList<Entity> amazon_sp_itemWarningsList,
            ref IList<Entity> amazon_sp_itemKeyWordsList, ref Dictionary<int, Dictionary<int, string>> dicPicture)
        {
            List<object> args = new List<object>();
            string where = FiterWhere(listFiter, args);
            listPrd = new Entity("sp_item").FindByWhere(where + " order by id" + Page(pageIndex, pageSize, args), args.ToArray());
            ReadParts(listPrd.Select(e => e.GetInt("id")).ToList(), ref listPrdAttr, ref amazon_sp_itemList, ref amazon_sp_ItemWarrantyList,
                ref amazon_sp_itemWarningsList, ref amazon_sp_itemKeyWordsList, ref dicPicture);
        }

        /// <summary>
        /// The same for the products with the given ids (joined by commas).
        /// </summary>
        public void NewGetProductData(string ids, ref IList<Entity> listPrd, ref IList<Entity> listPrdAttr,
            ref IList<Entity> amazon_sp_itemList, ref IList<Entity> amazon_sp_ItemWarrantyList, ref IList<Entity> amazon_sp_itemWarningsList,
            ref IList<Entity> amazon_sp_itemKeyWordsList, ref Dictionary<int, Dictionary<int, string>> dicPicture)
        {
            List<object> args = new List<object>();
            listPrd = new Entity("sp_item").FindByWhere(IdsWhere(ToIds(ids), args) + " order by id", args.ToArray());
            ReadParts(listPrd.Select(e => e.GetInt("id")).ToList(), ref listPrdAttr, ref amazon_sp_itemList, ref amazon_sp_ItemWarrantyList,
                ref amazon_sp_itemWarningsList, ref amazon_sp_itemKeyWordsList, ref dicPicture);
        }

        /// <summary>
        /// The same for the given products, and the user's shops.
        /// </summary>
        public void GetProductData(IList<int> itemIds, ref IList<Entity> productList, ref IList<Entity> contentList, ref Dictionary<int, Dictionary<int, string>> dicPicture,
            ref IList<Entity> shopList, ref IList<Entity> amazon_sp_itemList, ref IList<Entity> amazon_sp_ItemWarrantyList,
            ref IList<Entity> amazon_sp_itemWarningsList, ref IList<Entity> amazon_sp_itemKeyWordsList)
        {
            List<object> args = new List<object>();
            productList = new Entity("sp_item").FindByWhere(IdsWhere(itemIds, args) + " order by id", args.ToArray());
            ReadParts(itemIds, ref contentList, ref amazon_sp_itemList, ref amazon_sp_ItemWarrantyList, ref amazon_sp_itemWarningsList,
                ref amazon_sp_itemKeyWordsList, ref dicPicture);
            shopList = GetShopDataEntity();
        }

        private static void ReadParts(IList<int> ids, ref IList<Entity> contentList, ref IList<Entity> amazon_sp_itemList, ref IList<Entity> amazon_sp_ItemWarrantyList,
            ref IList<Entity> amazon_sp_itemWarningsList, ref IList<Entity> amazon_sp_itemKeyWordsList, ref Dictionary<int, Dictionary<int, string>> dicPicture)
        {
            contentList = PartsOf("sp_itemContent", ids);
            amazon_sp_itemList = PartsOf("amazon_sp_item", ids);
            amazon_sp_ItemWarrantyList = PartsOf("amazon_sp_itemWarranty", ids);
            amazon_sp_itemWarningsList = PartsOf("amazon_sp_itemWarnings", ids);
            amazon_sp_itemKeyWordsList = PartsOf("amazon_sp_itemKeyWords", ids);
            dicPicture = new Dictionary<int, Dictionary<int, string>>();
            foreach (Entity pic in PartsOf("sp_pictures", ids))
            {
                int itemId = pic.GetInt("itemId");
                if (!dicPicture.ContainsKey(itemId))
                {
                    dicPicture.Add(itemId, new Dictionary<int, string>());
                }
                dicPicture[itemId][pic.GetInt("picIndex")] = pic.GetString("localPath");
            }
        }

        private static IList<Entity> PartsOf(string table, IEnumerable<int> ids)
        {
            List<object> args = new List<object>();
            return new Entity(table).FindByWhere("itemId in (" + InMarks(ids, args) + ") order by id", args.ToArray());
        }

        /// <summary>
        /// The user's shops, the local one included.
        /// </summary>
        public IList<Entity> GetShopDataEntity()
        {
            return GetShopListContainsLocalShop();
        }

        public DataTable GetShopData()
        {
            return GetAllShopInfoContainsLocalShop();
        }

        /// <summary>
        /// Saves the results of the products (an earlier result of a product is replaced).
        /// </summary>
        public void SaveProductComplete(IEnumerable<ProductCheckCompleteDTO> list, int checkType)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            try
            {
                foreach (ProductCheckCompleteDTO dto in list)
                {
                    Entity e = new Entity("chk_productComplete", helper) { AllowAutoIncrease = false };
                    e["id"] = dto.ProductId;
                    e["productName"] = dto.ProductName;
                    e["shopId"] = dto.ShopId;
                    e["valid"] = dto.Valid;
                    e["invalidReason"] = dto.InvalidReason;
                    e["checkType"] = checkType;
                    e["sszgUserName"] = UserName;
                    e.InsertOrUpdateByKey();
                }
                helper.Commit();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }

        public void SaveProductComplete(IEnumerable<ProductCheckCompleteDTO> list)
        {
            SaveProductComplete(list, 0);
        }

        /// <summary>
        /// Saves the results of chosen products, valid or not.
        /// </summary>
        public void SaveAnyProductComplete(IEnumerable<ProductCheckCompleteDTO> list)
        {
            SaveProductComplete(list, 1);
        }

        public void SaveAnyProductComplete(ProductCheckCompleteDTO dto)
        {
            SaveProductComplete(new[] { dto }, 1);
        }
        #endregion

        #region stored results
        /// <summary>
        /// Deletes the user's results of one check (type: 0 all checks, 1 required fields,
        /// 2 pictures, 3 duplicates) made over all products (checkType 0) or chosen ones (1).
        /// Picture results are kept without that distinction.
        /// </summary>
        public void DelProductCheckData(int type, int checkType)
        {
            DelResults(type, "sszgUserName={0} and checkType={1}", UserName, checkType);
        }

        /// <summary>
        /// The same for the results of both kinds of check.
        /// </summary>
        public void DelProductCheckData(int type)
        {
            DelResults(type, "sszgUserName={0}", UserName);
        }

        private static void DelResults(int type, string where, params object[] args)
        {
            if (type == 0 || type == 1)
            {
                new Entity("chk_productComplete").DeleteByWhere(where, args);
            }
            if (type == 0 || type == 2)
            {
                new Entity("chk_productPic").DeleteByWhere("sszgUserName={0}", UserName);
            }
            if (type == 0 || type == 3)
            {
                string groups = "select id from chk_sameName where shopId in (select id from sys_shop where sszgUserName={0})" + (args.Length > 1 ? " and checkType={1}" : "");
                new Entity("chk_sameNameDetail").DeleteByWhere("sameNameId in (" + groups + ")", args);
                new Entity("chk_sameName").DeleteByWhere("id in (" + groups + ")", args);
            }
        }

        /// <summary>
        /// One page of the stored incomplete products (id, name, shop, reason, ship way, price,
        /// stock), with their properties, platform categories and online rows.
        /// </summary>
        public void GetProductData(int pageIndex, int pageSize, ref DataTable dt_product, ref DataTable dt_prd_property, ref DataTable dt_prd_sysSort, ref DataTable dt_prd_online)
        {
            List<object> args = new List<object> { UserName };
            dt_product = DbUtil.FindDtBySql(@"select c.id, c.productName as name, c.shopId, s.name as shopName, c.invalidReason, i.shipWay, i.price, i.nums
                from chk_productComplete c left join sp_item i on i.id=c.id left join sys_shop s on s.id=c.shopId
                where c.valid=0 and c.sszgUserName={0} order by c.id" + Page(pageIndex, pageSize, args), args.ToArray());
            List<int> ids = dt_product.Rows.Cast<DataRow>().Select(r => DataConvert.ToInt(r["id"])).ToList();
            args = new List<object>();
            string marks = InMarks(ids, args);
            dt_prd_property = DbUtil.FindDtBySql("select * from sp_property where itemId in (" + marks + ") order by itemId, id", args.ToArray());
            dt_prd_sysSort = DbUtil.FindDtBySql("select * from prd_sysSort where productId in (" + marks + ")", args.ToArray());
            dt_prd_online = DbUtil.FindDtBySql("select * from prd_online where productId in (" + marks + ")", args.ToArray());
        }

        /// <summary>
        /// One page of the products in the filter (prd_product) with their online rows.
        /// </summary>
        public void NewGetProductData(int pageIndex, int pageSize, IEnumerable<ProductFiterDTO> listFiter, ref IList<Entity> List, ref IList<Entity> listOnline)
        {
            List<object> args = new List<object>();
            string where = FiterWhere(listFiter, args);
            List = new Entity("prd_product").FindByWhere("id in (select id from sp_item where " + where + ") order by id" + Page(pageIndex, pageSize, args), args.ToArray());
            listOnline = OnlineOf(List.Select(e => e.GetInt("id")));
        }

        /// <summary>
        /// The given products (prd_product) with their online rows, and the user's shops.
        /// </summary>
        public void GetProductData(IList<int> productIds, ref IList<Entity> productList, ref IList<Entity> onlineList, ref IList<Entity> shopList)
        {
            List<object> args = new List<object>();
            productList = new Entity("prd_product").FindByWhere("id in (select id from sp_item where " + IdsWhere(productIds, args) + ") order by id", args.ToArray());
            onlineList = OnlineOf(productIds);
            shopList = GetShopDataEntity();
        }

        private static IList<Entity> OnlineOf(IEnumerable<int> ids)
        {
            List<object> args = new List<object>();
            return new Entity("prd_online").FindByWhere("productId in (" + InMarks(ids, args) + ")", args.ToArray());
        }

        /// <summary>
        /// The rows of a dictionary (sys_sysEnum) by its code.
        /// </summary>
        public DataTable GetInitData(string code)
        {
            return DbUtil.FindDtBySql("select * from sys_sysEnum where code={0} order by id", code);
        }

        /// <summary>
        /// The platforms' properties (id, name) and the names of the ship ways (value, name), to
        /// show a product's properties and ship way by name.
        /// </summary>
        public void GetSysProperty(ref DataTable sys_sysProperty, ref DataTable dt_ship)
        {
            sys_sysProperty = DbUtil.FindDtBySql("select id, sysId, name from sys_sysProperty order by id");
            dt_ship = DbUtil.FindDtBySql("select distinct value, name from sys_sysEnum where code={0}", "yflx");
        }
        #endregion
    }
}
