/*
 * Handles products found to share a name or code. It reads the matches and product details from
 * SameNameService, marks or deletes products, and can reduce a whole group to one kept product.
 * Reads return through ref arguments. DeleteAllSameNameOrSameCodeProduct is the only method with
 * its own logic; the rest forward to the service.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using NetShop.Client.Service;
using DataUtil;
using System.Data;
using NetShop.Client.DTO;
using CommonUtil;
using CommonText;
namespace NetShop.Client.Controller
{
    public class SameNameController
    {
        private SameNameService service=new SameNameService();
        /// <summary>
        /// 获得检测到的同名商品
        /// </summary>
        /// <param name="productName"></param>
        /// <param name="CheckType"></param>
        /// <param name="dt_data"></param>
        public void GetCheckSameNameInfo(string productName,int CheckType,ref DataTable dt_data,int selecttype)
        {
            // The service fills dt_data for the given productName, CheckType and selecttype.
            service.GetCheckSameNameInfo(productName, CheckType,ref dt_data, selecttype);

        }
        /// <summary>
        /// 获得检测到的同名商品
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="dt_sameName"></param>
        public void GetCheckSameNameInfoByID(string ID, ref DataTable dt_sameName)
        {
            service.GetCheckSameNameInfoById(ID, ref dt_sameName);

        }
        /// <summary>
        /// 删除商品
        /// </summary>
        /// <param name="list"></param>
        /// <param name="isUpload"></param>
        /// <param name="redundancyProduct"></param>
        public void DelSameNameProductList(IList<CheckPicRsltDTO> list, int isUpload, ref Entity redundancyProduct)
        {
            service.DelSameNameProductList(list, isUpload,ref redundancyProduct);

        }
        /// <summary>
        /// 设置同名商品
        /// </summary>
        /// <param name="prd_id"></param>
        /// <param name="redundancyProduct"></param>
        public void SetSameNameProduct(string prd_id, ref Entity redundancyProduct)
        {
            service.SetSameNameProduct(prd_id, ref redundancyProduct);
        }
        /// <summary>
        /// 查找商品
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="sp_item"></param>
        public void GetProductInfo(string itemId, ref Entity sp_item)
        {
            service.GetProductInfo(itemId,ref sp_item);
        }

        public void DeleteProduct(int productId, int isDel)
        {
            // isDel is passed to the service unchanged.
            service.DeleteProduct(productId, isDel);
        }

        /// <summary>
        /// Loads the group by its detail id, chooses one product to keep, then deletes every other
        /// product in the group.
        /// </summary>
        public void DeleteAllSameNameOrSameCodeProduct(string sameNameDetailId, int isDel)
        { 
            int firstProductId = 0;
            DataTable dtSameProduct = new DataTable();
            GetCheckSameNameInfoByID(sameNameDetailId, ref dtSameProduct);
            // States are tried in this priority order, and the first one whose rows give a
            // non-zero id from GetFirstProduct chooses the keeper. For example, with no rows in
            // "1" and rows in "9" giving id 57, product 57 is kept and the remaining states are
            // not examined.
            foreach (string strStatus in new List<string>() { "1", "9", "0", "-1", "2" })	
            {
                // The state value is placed inside a DataTable filter expression, so the table
                // needs a column named state.
                DataRow[] dr = dtSameProduct.Select("state = '" + strStatus + "'");
                if (dr.Length > 0)
                {
                    firstProductId = service.GetFirstProduct(dr);
                    if (firstProductId != 0) break;
                }
            }
            // If no state yields a keeper, the first made of the whole group is kept.
            if (firstProductId == 0) firstProductId = service.GetFirstProduct(dtSameProduct.Select());
            foreach (DataRow drSameProduct in dtSameProduct.Rows)
            {
                // Ids are compared as strings. If firstProductId is still 0, no productId other
                // than "0" matches it, so those rows are all deleted.
                if (drSameProduct["productId"].ToString() != firstProductId.ToString())
                {
                    // Each delete is a separate service call with no catch, so a failure stops the
                    // loop and leaves the earlier deletions in place.
                    service.DeleteProduct(DataConvert.ToInt(drSameProduct["productId"].ToString()), isDel);
                }
            }
        }
    }
}
