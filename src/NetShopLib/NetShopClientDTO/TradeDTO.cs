namespace NetShopClientDTO
{
    /// <summary>
    /// An entry of the trade list: the orders of a shop (0: every shop) in a state (-1: every
    /// state).
    /// </summary>
    public class TradeDTO
    {
        public int ShopId { get; set; }
        public int State { get; set; }
        public string Name { get; set; }
    }
}
