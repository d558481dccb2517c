namespace NetShop.Client.DTO
{
    /// <summary>
    /// A sell property the seller named himself (a row of sp_customProperty).
    /// </summary>
    public class ProductCustomPropertyDTO
    {
        public int itemId { get; set; }
        public int sysId { get; set; }
        public string customPropertyName { get; set; }
    }
}
