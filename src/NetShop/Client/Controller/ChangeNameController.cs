using DataUtil;
using NetShop.Client.Service;
using CommonUtil;

namespace NetShop.Client.Controller
{
    /// <summary>
    /// 产品名称修改控制类
    /// </summary>
    public class ChangeNameController
    {
        private ChangeNameService service = new ChangeNameService();

        /// <summary>
        /// 保存产品名称
        /// </summary>
        /// <param name="id"></param>
        /// <param name="prd_id"></param>
        /// <param name="prd_name"></param>
        public bool SaveProductName(string id, string prd_id, string prd_name,ref Entity ent)
        {
            // ent is passed by ref, so the service can replace the caller's entity.
            return service.SaveProductName(id, prd_id, prd_name,ref ent);
        }

        /// <summary>
        /// 检查是否存在相同的商品名称
        /// </summary>
        /// <param name="prd_id"></param>
        /// <param name="prd_name"></param>
        /// <returns></returns>
        public int CheckName(string prd_id, string prd_name)
        {
            // The returned count lets the caller reject a duplicate name before saving.
            return service.CheckName(prd_id, prd_name);
        }


        /// <summary>
        /// 保存产品外部编码
        /// </summary>
        /// <param name="id"></param>
        /// <param name="prd_id"></param>
        /// <param name="prd_sellerCode"></param>
        public bool SaveProductSellerCode(string id, string prd_id, string prd_sellerCode,ref Entity ent)
        {
            return service.SaveProductSellerCode(id, prd_id, prd_sellerCode,ref ent);
        }

        /// <summary>
        /// 检查是否存在相同的商品编码
        /// </summary>
        /// <param name="prd_id"></param>
        /// <param name="prd_sellerCode"></param>
        /// <returns></returns>
        public int CheckSellerCode(string prd_id, string prd_sellerCode)
        {
            // The returned count lets the caller reject a duplicate seller code before saving.
            return service.CheckSellerCode(prd_id, prd_sellerCode);
        }
    }
}
