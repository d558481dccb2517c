namespace NetShop.Client.DTO
{
    /// <summary>
    /// A product copied in the product list, to be pasted into another shop.
    /// </summary>
    public class ProductCopyInfoDTO
    {
        /// <summary>
        /// The copied product (sp_item id).
        /// </summary>
        public int SpItemId { get; set; }
    }
}
