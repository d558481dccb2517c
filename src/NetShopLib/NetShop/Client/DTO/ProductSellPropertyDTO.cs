namespace NetShop.Client.DTO
{
    /// <summary>
    /// A sell-property combination (SKU) of a product (a row of sp_sellProperty): sellProInfos is
    /// "propertyId:valueId:propertyName:valueName" parts joined by '|'.
    /// </summary>
    public class ProductSellPropertyDTO
    {
        public int itemId { get; set; }
        public int sysId { get; set; }
        public int shopId { get; set; }
        public string sellProInfos { get; set; }
        public decimal price { get; set; }
        public int nums { get; set; }
        public string code { get; set; }
        public string remark { get; set; }
    }
}
