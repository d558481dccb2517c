namespace NetShop.Client.DTO
{
    /// <summary>
    /// The short name printed for a product of a shop (sys_itemShortName); Id 0 is a new one.
    /// </summary>
    public class OrderItemShortNameDTO
    {
        public int Id { get; set; }
        public int ShopId { get; set; }
        public string ItemName { get; set; }
        public string ShortName { get; set; }
    }
}
