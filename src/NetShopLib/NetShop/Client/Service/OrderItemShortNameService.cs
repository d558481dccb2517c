using System.Data;
using DataUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The short names printed for products of the user's shops (sys_itemShortName).
    /// </summary>
    public class OrderItemShortNameService : BaseService
    {
        /// <summary>
        /// The short names containing shortName whose product names contain itemName, of the shop
        /// (0: every shop of the user).
        /// </summary>
        public DataTable GetItemShortNameList(string shortName, string itemName, int shopId)
        {
            return DbUtil.FindDtBySql("select n.id, n.shopId, s.name as shopName, n.itemName, n.shortName from sys_itemShortName n inner join sys_shop s on s.id=n.shopId"
                + " where s.isDelete=0 and s.sszgUserName={0} and ({1}=0 or n.shopId={1}) and n.shortName like '%{2}%' and n.itemName like '%{3}%' order by n.id",
                UserName, shopId, shortName ?? "", itemName ?? "");
        }

        public void DelItemShortName(int id)
        {
            new Entity("sys_itemShortName").DeleteByKey(id);
        }

        /// <summary>
        /// Adds the short name (Id 0) or changes it.
        /// </summary>
        public void SaveOrUpdateItemShortName(OrderItemShortNameDTO dto)
        {
            Entity e = new Entity("sys_itemShortName");
            e["shopId"] = dto.ShopId;
            e["itemName"] = dto.ItemName;
            e["shortName"] = dto.ShortName;
            if (dto.Id > 0)
            {
                e["id"] = dto.Id;
                e.UpdateByKey();
            }
            else
            {
                dto.Id = e.Insert();
            }
        }
    }
}
