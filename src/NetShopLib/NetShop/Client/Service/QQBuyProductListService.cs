using System.Collections.Generic;
using System.Data;
using DataUtil;
using NetShop.Client.DTO;
using NetShop.OperateUtil;

namespace NetShop.Client.Service
{
    /// <summary>
    /// The product list of a QQ buy shop. A product can head a group (its sell-property
    /// combinations are the group's other products, parentId = the head): the group is deleted,
    /// put on sale and taken off it together.
    /// </summary>
    public class QQBuyProductListService : ProductListService
    {
        /// <summary>
        /// The rows of the list; a condition given as text (e.g. "id=5") names these columns.
        /// </summary>
        private const string ListRows = @"select * from (select id, parentId as parentid, name, code, price, nums, state, onLineKey,
            shopId, shopSortIds, isTmp, isDelete, modifyDate from sp_item) t";

        public new DataTable GetPrdInfo(ProductListQuery productListQuery)
        {
            return PlatformProductList.FindRows(ListRows, productListQuery);
        }

        /// <summary>
        /// The rows that the condition selects, one page of them when isPage.
        /// </summary>
        public DataTable GetPrdDataBySql(string where, ProductListQuery productListQuery, bool isPage)
        {
            return PlatformProductList.FindRows(ListRows, where, new object[0], productListQuery, isPage);
        }

        public new Dictionary<int, EntityCustom> GetSelectedPrdInfo(List<int> lstPrdIds, int sysId)
        {
            return PlatformProductList.FindSelected(ListRows, lstPrdIds, sysId, this);
        }

        public int GetItemParentid(int itemId)
        {
            return DbUtil.GetIntBySql("select parentId from sp_item where id={0}", itemId);
        }

        /// <summary>
        /// Puts the product on sale or into stock; a group's head takes the products of its group
        /// that the operation changes with it. False when one of them fails.
        /// </summary>
        public new bool SaveOnSell(int itemId, ListOperationEnum listOperationEnum)
        {
            bool ok = base.SaveOnSell(itemId, listOperationEnum);
            foreach (Entity child in GetQQItemIdsList(itemId, listOperationEnum))
            {
                ok = base.SaveOnSell(child.GetInt("id"), listOperationEnum) && ok;
            }
            return ok;
        }

        /// <summary>
        /// Moves into the recycle bin the chosen products of a group (group.Value), or the whole
        /// group of the head group.Key when none is chosen; isUpload "1" also deletes them online.
        /// </summary>
        public bool DeleteItemList(KeyValuePair<int, List<int>> group, string isUpload)
        {
            bool ok = true;
            foreach (int id in GroupIds(group))
            {
                ok = DeleteItemList(id, isUpload) && ok;
            }
            return ok;
        }

        /// <summary>
        /// Deletes the same products for good, on the platform and here.
        /// </summary>
        public bool DeleteItemListOver(KeyValuePair<int, List<int>> group)
        {
            bool ok = true;
            foreach (int id in GroupIds(group))
            {
                ok = PlatformProductList.DeletePublished(id, this) && ok;
            }
            return ok;
        }

        private List<int> GroupIds(KeyValuePair<int, List<int>> group)
        {
            if (group.Value != null && group.Value.Count > 0)
            {
                return group.Value;
            }
            List<int> ids = new List<int> { group.Key };
            ids.AddRange(GetChildItemID(group.Key));
            return ids;
        }
    }
}
