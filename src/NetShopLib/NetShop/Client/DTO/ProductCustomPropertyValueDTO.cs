namespace NetShop.Client.DTO
{
    /// <summary>
    /// A value of a sell property the seller named himself (a row of sp_customPropertyValue).
    /// </summary>
    public class ProductCustomPropertyValueDTO
    {
        public int itemId { get; set; }
        public int sysId { get; set; }
        public string customPropertyName { get; set; }
        public string customPropertyValue { get; set; }
    }
}
