/*
 * Checks one product at a time for completeness and records the outcome. A caller first fills the
 * product, content, picture, shop and per-item lists through GetEntitysForPrd. It then passes one
 * product and its matching pieces to CheckPrdComplete. That method picks a checker by the shop's
 * sysId, saves a ProductCheckCompleteDTO through the shared ProductCheckService and returns the
 * problem text. Two public counters keep their values across calls on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NetShop.Client.Service;
using DataUtil;
using NetShop.Common;
using NetShop.Client.DTO;

namespace NetShop.Client.Controller
{
    public class CheckOneCompleteWayController
    {
        ProductCheckService service = new ProductCheckService();
        /// <summary>
        /// Incremented once per CheckPrdComplete call and never reset in this class, so it keeps
        /// counting across batches run on one instance.
        /// </summary>
        public int productCompleteCount;
        /// <summary>
        /// Counts calls whose check text was non-blank, that is, products saved with Valid = 0;
        /// read together with productCompleteCount it gives failed out of checked.
        /// </summary>
        public int isUnablePrdComplete;

        /// <summary>
        /// Only forwards to ProductCheckService.GetProductData, which fills the ref collections for
        /// the given item ids.
        /// </summary>
        public void GetEntitysForPrd(IList<int> itemIds,
           ref IList<Entity> productList,
           ref IList<Entity> contentList,
           ref Dictionary<int, Dictionary<int, string>> dicPicture,
           ref IList<Entity> shopList,
           ref IList<Entity> amazon_sp_itemList,
           ref IList<Entity> amazon_sp_ItemWarrantyList,
           ref IList<Entity> amazon_sp_itemWarningsList,
           ref IList<Entity> amazon_sp_itemKeyWordsList)
        {
            service.GetProductData(itemIds,
              ref productList, ref contentList, ref dicPicture, ref shopList,
              ref amazon_sp_itemList,
              ref amazon_sp_ItemWarrantyList,
              ref amazon_sp_itemWarningsList,
              ref amazon_sp_itemKeyWordsList
             );
        }

     

        public string CheckPrdComplete(Entity prdInfo, IList<Entity> listContent, Dictionary<int, string> dicPicture, IList<Entity> listShop,
              Entity amazon_sp_item, Entity amazon_sp_ItemWarranty, Entity amazon_sp_itemWarnings, Entity amazon_sp_itemKeyWords)
        {
            // shopDic maps shop id to sysId and contentDic maps item id to content text; both keep
            // the first entry per id and ignore later duplicates. The product's shopId must appear
            // in listShop, or shopDic[shopId] throws KeyNotFoundException.
            Dictionary<int, int> shopDic = new Dictionary<int, int>();
            Dictionary<int, string> contentDic = new Dictionary<int, string>();
            foreach (Entity shop in listShop)
            {
                if (!shopDic.ContainsKey(shop.GetInt("id")))
                {
                    shopDic.Add(shop.GetInt("id"), shop.GetInt("sysId"));
                }
            }

            foreach (Entity itemContent in listContent)
            {
                if (!contentDic.ContainsKey(itemContent.GetInt("itemId")))
                {
                    contentDic.Add(itemContent.GetInt("itemId"), itemContent.GetString("content"));
                }
            }
            string checkInfo = "";

            productCompleteCount++;

            ProductCheckCompleteDTO productCheckDTO = new ProductCheckCompleteDTO();

            productCheckDTO.ProductId = prdInfo.GetInt("id");
            productCheckDTO.ProductName = prdInfo.GetString("name");
            int shopId = prdInfo.GetInt("shopId");
            int sysId = shopDic[shopId];
            // A product with no content entry is checked with empty content.
            string content = contentDic.ContainsKey(prdInfo.GetInt("id")) ? contentDic[prdInfo.GetInt("id")] : "";


            // sysId 1, 2 and 6 share the factory-built checker with a comma separator, and sysId 5
            // uses the checker that also takes the four per-item entities. Any other sysId runs no
            // check, so checkInfo stays empty and the product is saved as Valid = 1.
            if (sysId == 1 || sysId == 2 || sysId == 6)
            {
                ICheckProduct checkProduct = CheckProductFactory.GetCheckProduct(sysId);
                checkInfo = checkProduct.CheckAll(prdInfo, dicPicture, content, ",");
            }
            else if (sysId == 5)
            {
                CheckProductOfAmazon checkAmazonProduct = new CheckProductOfAmazon();
                checkInfo = checkAmazonProduct.CheckAll(prdInfo, amazon_sp_item, amazon_sp_ItemWarranty, amazon_sp_itemWarnings, amazon_sp_itemKeyWords,
                          null, content, "", ",");
            }

            productCheckDTO.ShopId = shopId;
            // Whitespace-only text counts as passing, so a single space gives Valid = 1.
            // InvalidReason keeps the untrimmed text, while the return value is trimmed.
            if (!string.IsNullOrEmpty(checkInfo.Trim()))
            {
                productCheckDTO.Valid = 0;
                productCheckDTO.InvalidReason = checkInfo;
                isUnablePrdComplete++;
            }
            else
            {
                productCheckDTO.Valid = 1;
                productCheckDTO.InvalidReason = checkInfo;
            }
           
            // The result is saved for valid and invalid products alike before the method returns.
            service.SaveAnyProductComplete(productCheckDTO);
            return checkInfo.Trim();
        }
    }
}
