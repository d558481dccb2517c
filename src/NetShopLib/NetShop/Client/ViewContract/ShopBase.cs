namespace NetShop.Client.ViewContract
{
    /// <summary>
    /// The shop lists that the screens offer to choose from.
    /// </summary>
    public class ShopBase : NetShop.Client.Service.BaseService
    {
    }
}
