namespace NetShopClientService
{
    /// <summary>
    /// The presenters' name for the product checks' data service.
    /// </summary>
    public class ProductCheckService : NetShop.Client.Service.ProductCheckService
    {
    }
}
