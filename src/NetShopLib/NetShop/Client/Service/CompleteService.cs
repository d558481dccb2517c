using System.Collections.Generic;
using System.Data;
using CommonUtil;
using DataUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The stored results of the required-field check (chk_productComplete, keyed by the product
    /// id): the user's incomplete products.
    /// </summary>
    public class CompleteService : BaseService
    {
        protected const string ResultSql = @"select c.id, c.productName as name, c.shopId, s.name as shopName, c.invalidReason, i.state, '' as showUrl
            from chk_productComplete c left join sp_item i on i.id=c.id left join sys_shop s on s.id=c.shopId
            where c.valid=0 and c.sszgUserName={0}";

        /// <summary>
        /// The incomplete products found by a check of all products (checkType 0) or of chosen
        /// ones (1), of a shop and one of its categories (empty or 0: all).
        /// </summary>
        public void GetCheckCompleteInfo(string shopId, string sortId, int CheckType, ref IList<EntityCustom> list)
        {
            string sql = ResultSql + " and c.checkType={1}";
            if (DataConvert.ToInt(shopId) > 0)
            {
                sql += " and c.shopId={2}";
            }
            if (DataConvert.ToInt(sortId) > 0)
            {
                sql += " and ','||i.shopSortIds||',' like '%,{3},%'";
            }
            list = DbUtil.FindBySql(sql + " order by c.id", UserName, CheckType, DataConvert.ToInt(shopId), DataConvert.ToInt(sortId));
        }

        /// <summary>
        /// The product, with showUrl its page on its platform ("" while it is not online); null
        /// when it is gone.
        /// </summary>
        public Entity GetProductEntity(string productId)
        {
            Entity e = new Entity("sp_item").FindByKey(DataConvert.ToInt(productId));
            if (e != null)
            {
                string key = e.GetString("onLineKey");
                e["showUrl"] = string.IsNullOrEmpty(key) ? "" : new ProductListService().GetUrl(e.GetInt("sysId"), key);
            }
            return e;
        }

        /// <summary>
        /// Deletes the result of a product; false when there was none.
        /// </summary>
        public bool DelCompleteById(string data_id)
        {
            return new Entity("chk_productComplete").DeleteByWhere("id={0} and sszgUserName={1}", DataConvert.ToInt(data_id), UserName) > 0;
        }

        public DataTable GetShopSort(string shopId)
        {
            return GetShopSortDt(DataConvert.ToInt(shopId));
        }
    }
}
