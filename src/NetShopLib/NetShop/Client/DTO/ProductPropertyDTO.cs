namespace NetShop.Client.DTO
{
    /// <summary>
    /// A property value of a product (a row of sp_property): propertyId is the category property
    /// (sys_sysProperty), name and value the chosen or typed value.
    /// </summary>
    public class ProductPropertyDTO
    {
        public int itemId { get; set; }
        public int sysId { get; set; }
        public int shopId { get; set; }
        public int propertyId { get; set; }
        public string name { get; set; }
        public string value { get; set; }
        public int isSellPro { get; set; }
    }
}
