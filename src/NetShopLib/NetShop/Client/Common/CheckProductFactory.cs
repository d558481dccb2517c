namespace NetShop.Client.Common
{
    /// <summary>
    /// The controllers' name for NetShop.Common.CheckProductFactory.
    /// </summary>
    public static class CheckProductFactory
    {
        public static ICheckProduct GetCheckProduct(int sysId)
        {
            return (ICheckProduct)NetShop.Common.CheckProductFactory.GetCheckProduct(sysId);
        }
    }
}
