namespace NetShop.Common
{
    /// <summary>
    /// The checker of a platform's required fields.
    /// </summary>
    public static class CheckProductFactory
    {
        /// <summary>
        /// Taobao (1), Paipai (2) and Pinju (6) require the same fields.
        /// </summary>
        public static ICheckProduct GetCheckProduct(int sysId)
        {
            return new CheckProductOfPlatform();
        }
    }
}
