using System.Collections.Generic;
using DataUtil;
using NetShop.BLL.Model.Amazon;
using NetShop.Client.DTO;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Reads and saves an Amazon product or template with its Amazon parts (see AmazonItemParts)
    /// and its Amazon categories, inside the caller's transaction.
    /// </summary>
    public class AmazonProductBaseService : ProductDetailService
    {
        private const int AmazonSysId = (int)SysInfoEnum.AMAZON;

        /// <summary>
        /// The product row, its description row and its Amazon parts (null where it has none), and
        /// its pictures in their order.
        /// </summary>
        public void GetPrdOrTmpInfo(bool isTmp, int itemId, ref Entity sp_item, ref Entity sp_itemContent, ref Entity amazon_sp_item,
            ref Entity amazon_sp_ItemWarranty, ref Entity amazon_sp_itemWarnings, ref Entity amazon_sp_itemKeyWords, ref IList<Entity> lstPic)
        {
            GetPrdOrTmpInfoEntity(isTmp, itemId, ref sp_item, ref sp_itemContent, ref amazon_sp_item, ref amazon_sp_ItemWarranty, ref amazon_sp_itemWarnings, ref amazon_sp_itemKeyWords);
            lstPic = GetLstEntPictures(isTmp, itemId);
        }

        public void GetPrdOrTmpInfoEntity(bool isTmp, int itemId, ref Entity sp_item, ref Entity sp_itemContent, ref Entity amazon_sp_item,
            ref Entity amazon_sp_ItemWarranty, ref Entity amazon_sp_itemWarnings, ref Entity amazon_sp_itemKeyWords)
        {
            sp_item = GetPrdOrTmpInfo(isTmp, itemId);
            sp_itemContent = new Entity("sp_itemContent").GetFirstByWhere("itemId={0}", itemId);
            amazon_sp_item = AmazonItemParts.Load(AmazonItemParts.Item, itemId);
            amazon_sp_ItemWarranty = AmazonItemParts.Load(AmazonItemParts.Warranty, itemId);
            amazon_sp_itemWarnings = AmazonItemParts.Load(AmazonItemParts.Warnings, itemId);
            amazon_sp_itemKeyWords = AmazonItemParts.Load(AmazonItemParts.KeyWords, itemId);
        }

        /// <summary>
        /// Saves the changed product itemId with its parts; null parts, categories (listSysSort)
        /// or pictures leave those as they are.
        /// </summary>
        public void Update(IDbHelper dbHelper, bool isTmp, int itemId, Entity sp_item, Entity sp_itemContent, Entity amazon_sp_item,
            Entity amazon_sp_ItemWarranty, Entity amazon_sp_itemWarnings, Entity amazon_sp_itemKeyWords, IList<Entity> listSysSort, List<PictureInfo> lstPictureInfo)
        {
            sp_item["id"] = itemId;
            SetSysSorts(sp_item, listSysSort);
            Update(dbHelper, isTmp, sp_item, null, lstPictureInfo);
            SaveParts(dbHelper, itemId, sp_itemContent, amazon_sp_item, amazon_sp_ItemWarranty, amazon_sp_itemWarnings, amazon_sp_itemKeyWords, listSysSort);
        }

        /// <summary>
        /// Inserts the product (or template) of shop shopId with its parts and returns its id; a
        /// product with an itemIdForKc shares the stock of that product.
        /// </summary>
        public int Insert(IDbHelper dbHelper, bool isTmp, string itemIdForKc, int shopId, Entity sp_item, Entity sp_itemContent, Entity amazon_sp_item,
            Entity amazon_sp_ItemWarranty, Entity amazon_sp_itemWarnings, Entity amazon_sp_itemKeyWords, IList<Entity> listSysSort, List<PictureInfo> lstPictureInfo)
        {
            sp_item["shopId"] = shopId;
            SetSysSorts(sp_item, listSysSort);
            int id = string.IsNullOrEmpty(itemIdForKc)
                ? Insert(dbHelper, isTmp, sp_item, null, lstPictureInfo)
                : InsertAndCreateKcItem(dbHelper, isTmp, itemIdForKc, sp_item, null, lstPictureInfo);
            SaveParts(dbHelper, id, sp_itemContent, amazon_sp_item, amazon_sp_ItemWarranty, amazon_sp_itemWarnings, amazon_sp_itemKeyWords, listSysSort);
            return id;
        }

        /// <summary>
        /// The first of the chosen categories (sp_sysSort rows: sysSortId) is the product's own.
        /// </summary>
        private static void SetSysSorts(Entity sp_item, IList<Entity> listSysSort)
        {
            if (listSysSort != null)
            {
                sp_item["spSortId"] = listSysSort.Count > 0 ? listSysSort[0].GetInt("sysSortId") : 0;
            }
        }

        private static void SaveParts(IDbHelper dbHelper, int itemId, Entity sp_itemContent, Entity amazon_sp_item, Entity amazon_sp_ItemWarranty,
            Entity amazon_sp_itemWarnings, Entity amazon_sp_itemKeyWords, IList<Entity> listSysSort)
        {
            if (sp_itemContent != null)
            {
                SaveContent(dbHelper, itemId, sp_itemContent.GetString("content"));
            }
            AmazonItemParts.Save(dbHelper, AmazonItemParts.Item, itemId, amazon_sp_item);
            AmazonItemParts.Save(dbHelper, AmazonItemParts.Warranty, itemId, amazon_sp_ItemWarranty);
            AmazonItemParts.Save(dbHelper, AmazonItemParts.Warnings, itemId, amazon_sp_itemWarnings);
            AmazonItemParts.Save(dbHelper, AmazonItemParts.KeyWords, itemId, amazon_sp_itemKeyWords);
            if (listSysSort != null)
            {
                new Entity("sp_sysSort", dbHelper).DeleteByWhere("itemId={0} and sysId={1}", itemId, AmazonSysId);
                foreach (Entity sort in listSysSort)
                {
                    Entity row = new Entity("sp_sysSort", dbHelper);
                    row["itemId"] = itemId;
                    row["sysId"] = AmazonSysId;
                    row["sysSortId"] = sort.GetInt("sysSortId");
                    row.Insert();
                }
            }
        }
    }
}
