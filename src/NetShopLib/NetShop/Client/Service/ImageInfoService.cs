using System.Collections.Generic;
using System.Data;
using CommonUtil;
using DataUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The stored results of the description picture check (chk_productPic, one row per img tag,
    /// pictureState 1 normal): the user's products with broken pictures, by shop.
    /// </summary>
    public class ImageInfoService : BaseService
    {
        /// <summary>
        /// Per product: id, name, shopId, shopName, picCount and unableCount (the pictures that
        /// are not normal); only products with broken pictures.
        /// </summary>
        private const string ProductSql = @"select p.productId as id, max(p.productName) as name, i.shopId, s.name as shopName, count(*) as picCount,
            sum(case when p.pictureState<>1 then 1 else 0 end) as unableCount
            from chk_productPic p left join sp_item i on i.id=p.productId left join sys_shop s on s.id=i.shopId
            where p.sszgUserName={0} and ({1}=0 or i.shopId={1}) and p.productName like '%{2}%'
            group by p.productId, i.shopId, s.name having sum(case when p.pictureState<>1 then 1 else 0 end)>0";

        public void GetShop(ref DataTable dt)
        {
            dt = GetShop();
        }

        public DataTable GetShop()
        {
            return GetAllShopInfoContainsLocalShop();
        }

        /// <summary>
        /// The products of the shop with broken pictures.
        /// </summary>
        public void GetCheckPicInfo(string shopId, ref DataTable dt_data)
        {
            dt_data = DbUtil.FindDtBySql(ProductSql + " order by p.productId", UserName, DataConvert.ToInt(shopId), "");
        }

        /// <summary>
        /// One page of the products with broken pictures of a shop (empty or 0: all) whose name
        /// contains productName; count: how many there are.
        /// </summary>
        public void GetCheckPicInfo(int pageIndex, int pageSize, string shopId, string productName, ref int count, ref DataTable dt)
        {
            object[] args = { UserName, DataConvert.ToInt(shopId), productName ?? "", pageSize, (pageIndex - 1) * pageSize };
            count = DbUtil.GetIntBySql("select count(*) from (" + ProductSql + ")", args);
            dt = DbUtil.FindDtBySql(ProductSql + " order by p.productId limit {3} offset {4}", args);
        }

        public void GetCheckPicInfo(int pageIndex, int pageSize, ref int count, ref DataTable dt)
        {
            GetCheckPicInfo(pageIndex, pageSize, "", "", ref count, ref dt);
        }

        /// <summary>
        /// Per shop: shopId and the number of its products with broken pictures (unableCount).
        /// </summary>
        public DataTable GetCheckPicCount()
        {
            return DbUtil.FindDtBySql("select shopId, count(*) as unableCount from (" + ProductSql + ") group by shopId", UserName, 0, "");
        }

        public void GetProductInfo(string prd_id, ref Entity sp_entity)
        {
            sp_entity = new Entity("sp_item").FindByKey(DataConvert.ToInt(prd_id));
        }

        /// <summary>
        /// The checked pictures of the product, by index.
        /// </summary>
        public void GetProductInfo(string prd_id, ref IList<Entity> list)
        {
            list = new Entity("chk_productPic").FindByWhere("productId={0} and sszgUserName={1} order by picIndex", DataConvert.ToInt(prd_id), UserName);
        }

        public void GetProductInfo(string prd_id, ref Entity ent, ref IList<Entity> list)
        {
            GetProductInfo(prd_id, ref ent);
            GetProductInfo(prd_id, ref list);
        }

        /// <summary>
        /// Deletes the picture results of the product; false when there were none.
        /// </summary>
        public bool DelDetail(string prd_id)
        {
            return new Entity("chk_productPic").DeleteByWhere("productId={0} and sszgUserName={1}", DataConvert.ToInt(prd_id), UserName) > 0;
        }
    }
}
