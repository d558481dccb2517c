namespace NetShop.Client.Service
{
    /// <summary>
    /// Service of the shop chooser; its lookups are those of BaseService.
    /// </summary>
    public class SelectShopAndTmpService : BaseService
    {
    }
}
