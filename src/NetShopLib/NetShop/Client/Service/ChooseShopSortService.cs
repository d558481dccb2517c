namespace NetShop.Client.Service
{
    /// <summary>
    /// Service of the shop category chooser; its lookups are those of BaseService.
    /// </summary>
    public class ChooseShopSortService : BaseService
    {
    }
}
