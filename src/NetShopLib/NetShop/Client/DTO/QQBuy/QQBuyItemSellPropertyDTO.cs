namespace NetShop.Client.DTO.QQBuy
{
    /// <summary>
    /// One combination of sell-property values of a QQ buy product, e.g. "颜色:红色;尺码:L": each
    /// combination is a product of its own in the product's group (its sp_sellProperty row).
    /// </summary>
    public class QQBuyItemSellPropertyDTO
    {
        public string SellProInfos { get; set; }
        public string Code { get; set; }
    }
}
