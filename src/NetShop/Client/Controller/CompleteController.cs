/*
 * Fetches image records from CompleteService for a shop, sort and check type, then adds product
 * details to each record, looked up one row at a time. Deletion and shop-sort lookups go straight
 * through to the same service instance.
 */
using System.Collections.Generic;
using System.Text;
using NetShop.Client.Service;
using System.Windows.Forms;
using System.Data;
using NetShop.Client.DTO;
using DataUtil;

namespace NetShop.Client.Controller
{
    public class CompleteController : BaseController
    {
        /// <summary>
        /// 孤立图片service
        /// </summary>
        NetShop.Client.Service.CompleteService service = new Service.CompleteService();


        /// <summary>
        /// 取得文件盘无引用以及数据库无引用的图片信息
        /// </summary>
        /// <param name="shopId">店铺id</param>
        /// <param name="CheckType">类型：文件无引用、数据库无引用、文件数据库都无引用</param>
        /// <returns></returns>
        public IList<EntityCustom> GetCheckCompleteInfo(string shopId, string sortId, int CheckType)
        {
            // The list is passed by ref so the service can fill or replace it, and the method
            // returns whatever the service leaves here.
            IList<EntityCustom> ilist = new List<EntityCustom>();
            service.GetCheckCompleteInfo(shopId, sortId, CheckType, ref ilist);

            if (ilist.Count > 0)
            {
                int prodid;
                Entity pe;

                foreach (EntityCustom ec in ilist)
                {
                    // Each record's id is used as a product id and fetched separately, so N
                    // records mean N product lookups. Records whose lookup returns null keep their
                    // original fields.
                    prodid = ec.GetInt("id");
                    pe = GetProductEntity(prodid.ToString());

                    if (pe != null)
                    {
                        // Copies the product's state and show URL into the record under the keys
                        // state and showUrl; the second comes from the product's showurl column.
                        ec["state"] = pe.GetInt("state");
                        ec["showUrl"] = pe.GetString("showurl");
                    }
                }
            }

            return ilist;
        }

        /// <summary>
        /// 取得商品详细信息
        /// </summary>
        /// <param name="productId">商品id</param>
        /// <returns></returns>
        public Entity GetProductEntity(string productId)
        {
            return service.GetProductEntity(productId);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="data_id">数据id</param>
        /// <returns>是否成功删除</returns>
        public bool DelCompleteById(string data_id)
        {
            return service.DelCompleteById(data_id);
        }

        /// <summary>
        /// 获取商品平台分类
        /// </summary>
        /// <param name="shopId">店铺id</param>
        /// <returns>商品分类datatable</returns>
        public DataTable GetShopSort(string shopId)
        {
            return service.GetShopSort(shopId);
        }
    }
}
