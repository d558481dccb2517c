namespace NetShop.Client.DTO
{
    /// <summary>
    /// The state of one img tag of a product's description (PictureState: 1 normal, 2 missing
    /// or unreachable, 3 no quoted src, 4 no src). Its place in the product's list is its index.
    /// </summary>
    public class ProductCheckPicUrlDTO
    {
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public int PictureState { get; set; }
    }
}
