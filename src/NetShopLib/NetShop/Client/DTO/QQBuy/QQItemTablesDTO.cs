using System.Collections.Generic;
using DataUtil;

namespace NetShop.Client.DTO.QQBuy
{
    /// <summary>
    /// The rows a QQ buy product is saved as: the product, its description and the rows of its
    /// parts; for a new product the stock rows per sell-property combination.
    /// </summary>
    public class QQItemTablesDTO
    {
        public Entity Item { get; set; }
        public Entity ItemDetail { get; set; }
        public IList<Entity> ItemPicList { get; set; }
        public IList<Entity> ItemSellerSortList { get; set; }
        public IList<Entity> ItemPropertyList { get; set; }
        public IList<Entity> ItemStockList { get; set; }
        public Dictionary<QQBuyItemSellPropertyDTO, IList<Entity>> DicItemStockList { get; set; }
    }
}
