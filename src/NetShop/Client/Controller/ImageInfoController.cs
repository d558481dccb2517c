/*
 * Thin controller that forwards image-scan and product-info requests to one ImageInfoService,
 * passing tables and entities by ref so the results land in the caller's variables.
 */
using NetShop.Client.Service;
using System.Data;
using DataUtil;

namespace NetShop.Client.Controller
{
    public class ImageInfoController
    {
        /// <summary>
        /// 图片信息service
        /// </summary>
        NetShop.Client.Service.ImageInfoService service = new Service.ImageInfoService();


        public void GetShop()
        {
            DataTable dt = new DataTable();
            service.GetShop(ref dt);
        }

        /// <summary>
        /// 扫描出待上架的图片信息
        /// </summary>
        /// <param name="shopId">店铺id</param>
        /// <param name="dt_data">图片信息</param>
        public void GetCheckPicInfo(string shopId, ref DataTable dt_data)
        {
            // Whatever table the service fills or assigns here is what the caller sees through
            // dt_data.
            service.GetCheckPicInfo(shopId, ref dt_data);
        }

        /// <summary>
        /// 取得商品信息
        /// </summary>
        /// <param name="prd_id">商品id</param>
        /// <param name="sp_entity">商品信息</param>
        public void GetProductInfo(string prd_id, ref Entity sp_entity)
        {
            // sp_entity receives the product entity from the service in the same way.
            service.GetProductInfo(prd_id, ref sp_entity);
        }
    }
}
