namespace NetShop.Client.Common
{
    /// <summary>
    /// The controllers' name for NetShop.Common.CheckProductOfAmazon.
    /// </summary>
    public class CheckProductOfAmazon : NetShop.Common.CheckProductOfAmazon
    {
    }
}
