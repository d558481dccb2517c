namespace NetShop.Client.DTO.QQBuy
{
    /// <summary>
    /// The stock of a QQ buy product in one warehouse of its shop (a qq_itemStock row; a warehouse
    /// is a qq_stockInfo row). Prices are in fen.
    /// </summary>
    public class StockInfoDTO
    {
        /// <summary>
        /// The stock row, 0 while the product has none in this warehouse.
        /// </summary>
        public int Id { get; set; }
        public int StockInfoId { get; set; }
        public int StockHouseId { get; set; }
        /// <summary>
        /// The warehouse's name.
        /// </summary>
        public string Name { get; set; }
        public string SaleState { get; set; }
        public string EstimateDispatch { get; set; }
        /// <summary>
        /// The product the stock belongs to.
        /// </summary>
        public int ItemStockId { get; set; }
        public int Count { get; set; }
        public int Price { get; set; }
        public string LocalCode { get; set; }
    }
}
