using System;
using System.Collections.Generic;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Saves a product or template made or changed on the product form, with its shop categories
    /// and pictures, inside the caller's transaction.
    /// </summary>
    public class ProductDetailService : ProductBase
    {
        /// <summary>
        /// Inserts the product row entity (an sp_item row) and returns its id, which is also set
        /// on entity. A product is recorded for upload; a template is not.
        /// </summary>
        public int Insert(IDbHelper dbHelper, bool isTmp, Entity entity, Dictionary<int, string> dicShopSortIdAndName, List<PictureInfo> lstPictureInfo)
        {
            Entity item = Copy(dbHelper, entity);
            item["id"] = null;
            Entity shop = new Entity("sys_shop", dbHelper).FindByKey(item.GetInt("shopId"));
            if (shop == null)
            {
                throw new ArgumentException("请选择商品所属的店铺");
            }
            item["sysId"] = shop.GetInt("sysId");
            item["isTmp"] = isTmp ? 1 : 0;
            item["isDelete"] = 0;
            item["sszgUserName"] = UserName;
            item["crtDate"] = DateTime.Now;
            item["modifyDate"] = DateTime.Now;
            SetShopSorts(item, dicShopSortIdAndName);
            int id = item.Insert();
            entity["id"] = id;
            SavePictures(dbHelper, id, lstPictureInfo ?? new List<PictureInfo>());
            SaveItemOperation(dbHelper, id, ListOperationEnum.Add);
            return id;
        }

        /// <summary>
        /// Inserts the product and gives it the stock of product itemIdForKc.
        /// </summary>
        public int InsertAndCreateKcItem(IDbHelper dbHelper, bool isTmp, string itemIdForKc, Entity entity, Dictionary<int, string> dicShopSortIdAndName, List<PictureInfo> lstPictureInfo)
        {
            int id = Insert(dbHelper, isTmp, entity, dicShopSortIdAndName, lstPictureInfo);
            Entity stockItem = new Entity("sp_item", dbHelper).FindByKey(CommonUtil.DataConvert.ToInt(itemIdForKc));
            if (stockItem != null)
            {
                new ProductListService().UpdateItemsKcInfo(dbHelper, entity, stockItem);
            }
            return id;
        }

        /// <summary>
        /// Saves the changed product row entity; null categories or pictures leave those as they
        /// are. A product's change is recorded for the sync.
        /// </summary>
        public void Update(IDbHelper dbHelper, bool isTmp, Entity entity, Dictionary<int, string> dicShopSortIdAndName, List<PictureInfo> lstPictureInfo)
        {
            Entity item = Copy(dbHelper, entity);
            item["modifyDate"] = DateTime.Now;
            if (dicShopSortIdAndName != null)
            {
                SetShopSorts(item, dicShopSortIdAndName);
            }
            item.UpdateByKey();
            int id = item.GetInt("id");
            if (lstPictureInfo != null)
            {
                SavePictures(dbHelper, id, lstPictureInfo);
            }
            SaveItemOperation(dbHelper, id, ListOperationEnum.Edit);
        }

        /// <summary>
        /// The default values of the shop's new products (kept with the shop).
        /// </summary>
        public Entity GetDefaultValue(int shopId)
        {
            return new Entity("sys_shopDefaultValue").GetFirstByWhere("shopId={0}", shopId);
        }

        /// <summary>
        /// The shop's product that an imported product replaces: the one with the same platform
        /// number, seller code and name; null when there is none.
        /// </summary>
        public Entity GetItemEnt(string onlineKey, string code, string name, int shopId)
        {
            return new Entity("sp_item").GetFirstByWhere("shopId={0} and isTmp=0 and isDelete=0 and ifnull(onLineKey,'')={1} and ifnull(code,'')={2} and name={3} order by id",
                shopId, onlineKey ?? "", code ?? "", name ?? "");
        }

        /// <summary>
        /// Saves an imported product with its description inside the caller's transaction: a new
        /// product when productDTO.id is 0, else over the product of that id. itemId is its id.
        /// False, and nothing saved, when it has no name. The shop's default values were applied
        /// by the importer as the user chose, so defaultValueDTO only comes along.
        /// </summary>
        public bool AddNewProduct(IDbHelper dbHelper, ShopDefaultValueDTO defaultValueDTO, ProductItemDTO productDTO, out int itemId)
        {
            itemId = productDTO.id;
            if (string.IsNullOrEmpty(productDTO.name) || productDTO.name.Trim().Length == 0)
            {
                return false;
            }
            Entity item = new Entity("sp_item", dbHelper);
            foreach (System.Reflection.PropertyInfo p in typeof(ProductItemDTO).GetProperties())
            {
                if (p.Name != "id" && p.Name != "renrafenUserName")
                {
                    item[p.Name] = p.GetValue(productDTO, null);
                }
            }
            item["modifyDate"] = DateTime.Now;
            if (productDTO.id > 0)
            {
                item["id"] = productDTO.id;
                item.UpdateByKey();
                SaveItemOperation(dbHelper, itemId, ListOperationEnum.Edit);
            }
            else
            {
                item["isTmp"] = 0;
                item["isDelete"] = 0;
                item["crtDate"] = DateTime.Now;
                itemId = item.Insert();
                SaveItemOperation(dbHelper, itemId, ListOperationEnum.Add);
            }
            SaveContent(dbHelper, itemId, productDTO.content);
            return true;
        }

        private static Entity Copy(IDbHelper dbHelper, Entity entity)
        {
            Entity item = new Entity("sp_item", dbHelper);
            foreach (Field f in entity.Fields)
            {
                item[f.FieldName] = f.FieldValue;
            }
            return item;
        }
    }
}
