/*
 * Thin presenter for checking one product. It forwards a lookup by product id and a save of
 * picture-URL data to CheckOneProductService and returns the service's results unchanged.
 */
using System.Collections.Generic;
using DataUtil;
using NetShopClientService;
using NetShopClientDTO;

namespace NetShopClientPresenter
{
    public class CheckOneProductPresenter
    {
        /// <summary>
        /// Created with the presenter and used by both methods.
        /// </summary>
        private CheckOneProductService service = new CheckOneProductService();
        public CheckOneProductPresenter()
        {
            
        }
        /// <summary>
        /// 通过商品编号查询商品
        /// </summary>
        /// <param name="prd_id"></param>
        /// <returns></returns>
        public Entity GetProductByID(string prd_id)
        {
            Entity entity = service.GetProductByID(prd_id);
            return entity;
        }

        /// <summary>
        /// Passes shopProduct by ref, so the caller's variable holds whatever entity the service
        /// leaves in it; the bool comes straight from the service.
        /// </summary>
        public bool SaveData(string productId, IList<IList<ProductCheckPicUrlDTO>> List, ref Entity shopProduct)
        {
            return service.SaveProductPicInfo(productId, List, ref shopProduct);
        }
    }
}
