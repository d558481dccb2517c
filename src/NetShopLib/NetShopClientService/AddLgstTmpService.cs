namespace NetShopClientService
{
    /// <summary>
    /// The presenters' name for the service of a new courier-bill template.
    /// </summary>
    public class AddLgstTmpService : NetShop.Client.Service.AddLgstTmpService
    {
    }
}
