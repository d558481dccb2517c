namespace NetShop.Client.DTO
{
    /// <summary>
    /// The required-field check of one product: Valid 0 when InvalidReason names what is missing.
    /// </summary>
    public class ProductCheckCompleteDTO
    {
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public int ShopId { get; set; }
        public int Valid { get; set; }
        public string InvalidReason { get; set; }
    }
}
