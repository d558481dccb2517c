namespace NetShop.Client.DTO
{
    /// <summary>
    /// The values a shop's new products take when they bring none (sys_shopDefaultValue).
    /// </summary>
    public class ShopDefaultValueDTO
    {
        public int ShopId { get; set; }
        public string province { get; set; }
        public string provinceName { get; set; }
        public string city { get; set; }
        public string cityName { get; set; }
        public int shipWay { get; set; }
        public string shipWayName { get; set; }
        /// <summary>
        /// "true" when the freight template shipTplId is used instead of the three fees.
        /// </summary>
        public string useShipTpl { get; set; }
        public int? shipTplId { get; set; }
        public decimal? shipSlow { get; set; }
        public decimal? shipFast { get; set; }
        public decimal? shipEMS { get; set; }
    }
}
