namespace NetShop.Client.DTO
{
    /// <summary>
    /// A message of a product check, carried by NewEventArgs. Type: 1 reading the duplicates,
    /// 2 checking description pictures, 3 checking required fields, 4 stopped or failed,
    /// 5 finished, 6 saving. IsUnableType tells which check IsUnableNum counts (1 duplicates,
    /// 2 pictures, 3 required fields).
    /// </summary>
    public class ProductCheckDTO
    {
        public string Message { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// The product being checked.
        /// </summary>
        public string ProductMessage { get; set; }
        public int ProductIndex { get; set; }
        public int ProductCount { get; set; }
        /// <summary>
        /// The number of img tags in the description of the product being checked.
        /// </summary>
        public int ProductPicCount { get; set; }
        public int IsUnableNum { get; set; }
        public int IsUnableType { get; set; }
        /// <summary>
        /// The number of groups with the same seller code.
        /// </summary>
        public int sameCodeNum { get; set; }
        /// <summary>
        /// 0 all products, else the chosen shops' products.
        /// </summary>
        public int CheckType { get; set; }
    }
}
