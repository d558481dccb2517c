using System.Collections.Generic;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Service
{
    /// <summary>
    /// One product for the picture check of a single product, and its saved results.
    /// </summary>
    public class CheckOneProductService : ProductCheckService
    {
        /// <summary>
        /// The product (sp_item) and its description row (sp_itemContent); null when missing.
        /// </summary>
        public void GetItemContentByID(string prd_id, ref Entity sp_itemContent, ref Entity sp_item)
        {
            int id = DataConvert.ToInt(prd_id);
            sp_item = new Entity("sp_item").FindByKey(id);
            sp_itemContent = new Entity("sp_itemContent").GetFirstByWhere("itemId={0}", id);
        }

        /// <summary>
        /// Replaces the product's picture results by the checked ones; shopProduct becomes the
        /// product.
        /// </summary>
        public bool SaveProductPicInfo(string productId, IList<IList<ProductCheckPicUrlDTO>> List, ref Entity shopProduct)
        {
            int id = DataConvert.ToInt(productId);
            new Entity("chk_productPic").DeleteByWhere("productId={0}", id);
            shopProduct = new Entity("sp_item").FindByKey(id);
            return SaveProductPicInfo(List);
        }
    }
}
