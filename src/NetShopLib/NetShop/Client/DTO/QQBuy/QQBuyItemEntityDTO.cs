using System.Collections.Generic;
using DataUtil;

namespace NetShop.Client.DTO.QQBuy
{
    /// <summary>
    /// The edit view of a QQ buy product: the product row, its shop categories, description,
    /// pictures (url or local path per place), properties, stock per warehouse and its
    /// sell-property combination; for a new product the stock per combination.
    /// </summary>
    public class QQBuyItemEntityDTO
    {
        public Entity QQItem { get; set; }
        public List<Entity> ShopSortList { get; set; }
        /// <summary>
        /// The description row (sp_itemContent: content).
        /// </summary>
        public Entity ItemDetail { get; set; }
        public string[] ItemPictures { get; set; }
        public int SysSortId { get; set; }
        public List<PropertyItemDTO> PropertyList { get; set; }
        public List<StockInfoDTO> StockInfoList { get; set; }
        public QQBuyItemSellPropertyDTO QQSellProperty { get; set; }
        public Dictionary<QQBuyItemSellPropertyDTO, IList<StockInfoDTO>> DicStockInfoList { get; set; }
    }
}
