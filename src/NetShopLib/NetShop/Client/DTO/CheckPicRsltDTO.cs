namespace NetShop.Client.DTO
{
    /// <summary>
    /// A product of a group of duplicates, chosen on the duplicate screen.
    /// </summary>
    public class CheckPicRsltDTO
    {
        /// <summary>
        /// The product (sp_item id).
        /// </summary>
        public int ProductId { get; set; }

        public string ProductName { get; set; }
    }
}
