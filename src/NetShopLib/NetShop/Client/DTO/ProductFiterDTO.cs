namespace NetShop.Client.DTO
{
    /// <summary>
    /// A shop and one of its categories whose products a check covers; SortId 0 for all of them.
    /// </summary>
    public class ProductFiterDTO
    {
        public int ShopId { get; set; }
        public int SortId { get; set; }
    }
}
