namespace NetShop.Client.DTO
{
    /// <summary>
    /// The search of the product template list.
    /// </summary>
    public class ProductTplListDTO
    {
        /// <summary>
        /// The shop of the templates; 0 for every shop of the user.
        /// </summary>
        public int ShopId { get; set; }
        /// <summary>
        /// Part of the template name; empty for all.
        /// </summary>
        public string TplName { get; set; }
    }
}
