/*
 * Forwards single-product reads and picture saves to a CheckOneProductService created with the
 * controller. Results come back through ref Entity arguments or the service's Boolean.
 */
using System;
using System.Collections.Generic;
using NetShop.Client.Service;
using NetShop.Client.DTO;
using System.Collections;
using DataUtil;
namespace NetShop.Client.Controller
{
    public class CheckOneProductController
    {
        private CheckOneProductService service = new CheckOneProductService();
        /// <summary>
        /// 获得单个商品信息
        /// </summary>
        /// <param name="prd_id"></param>
        /// <param name="sp_itemContent"></param>
        public void GetItemContentByID(string prd_id, ref Entity sp_itemContent, ref Entity sp_item)
        {
            // The service fills both ref entities with the product's content and item data.
            service.GetItemContentByID(prd_id, ref sp_itemContent, ref sp_item);
        }
        /// <summary>
        /// 保存操作
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="List"></param>
        /// <param name="shopProduct"></param>
        public Boolean SaveData(string productId, IList<IList<ProductCheckPicUrlDTO>> List,ref Entity shopProduct)
        {
           // List holds groups of picture URL rows. The return value is the service's result, and
           // shopProduct is passed by ref to the service.
           return service.SaveProductPicInfo(productId, List, ref shopProduct);
        }
    }
}
