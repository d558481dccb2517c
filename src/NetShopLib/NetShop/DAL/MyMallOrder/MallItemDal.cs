using DataUtil;

namespace NetShop.DAL.MyMallOrder
{
    /// <summary>
    /// The local side of an upload to the seller's Tmall mall: the product to send with its shop,
    /// category key and description, and the mark of a sent product.
    /// </summary>
    public static class MallItemDal
    {
        /// <summary>
        /// The product (not deleted) with its online id, its shop's sysId and sellerId, its category's key (cid)
        /// and its description (content); null when there is none.
        /// </summary>
        public static EntityCustom GetItem(int itemId)
        {
            foreach (EntityCustom e in new EntityCustom().FindBySql(@"select i.id, i.name, i.code, i.price, i.nums, i.spSortId, i.onLineKey, s.sysId as shopSysId, s.sellerId,
                ss.keys as cid, c.content from sp_item i inner join sys_shop s on s.id=i.shopId left join sys_sysSort ss on ss.id=i.spSortId
                left join sp_itemContent c on c.itemId=i.id where i.id={0} and i.isDelete=0 and i.isTmp=0", itemId))
            {
                return e;
            }
            return null;
        }

        /// <summary>
        /// Keeps the id the platform gave the product.
        /// </summary>
        public static void SetOnLineKey(int itemId, string onLineKey)
        {
            Entity item = new Entity("sp_item");
            item["id"] = itemId;
            item["onLineKey"] = onLineKey;
            item["modifyDate"] = System.DateTime.Now;
            item.UpdateByKey();
        }
    }
}
