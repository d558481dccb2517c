namespace NetShopClientService
{
    /// <summary>
    /// The presenters' name for the shared settings and lookups service.
    /// </summary>
    public class BaseService : NetShop.Client.Service.BaseService
    {
    }
}
