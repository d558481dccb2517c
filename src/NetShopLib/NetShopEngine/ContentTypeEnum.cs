namespace NetShopEngine
{
    /// <summary>
    /// The kind of data an engine gathers, downloads or uploads; the number is what the task
    /// tables keep.
    /// </summary>
    public enum ContentTypeEnum
    {
        Product = 1,
        OrderInfo = 2,
        /// <summary>
        /// The presenters' name for Product.
        /// </summary>
        ProductInfo = Product,
        /// <summary>
        /// A complaint about an order (bill_complain).
        /// </summary>
        Complain = 3,
        /// <summary>
        /// A shop's interface keys (app key and secret) on its platform.
        /// </summary>
        API = 9
    }
}
