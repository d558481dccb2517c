namespace NetShop.Client.Common
{
    /// <summary>
    /// The controllers' name (Common.ICheckProduct from NetShop.Client.Controller) for the checker
    /// of a platform's required fields, NetShop.Common.ICheckProduct.
    /// </summary>
    public interface ICheckProduct : NetShop.Common.ICheckProduct
    {
    }
}
