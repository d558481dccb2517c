namespace NetShopClientService
{
    /// <summary>
    /// The presenters' name for the grid column order service.
    /// </summary>
    public class SetColunmSortService : NetShop.Client.Service.SetColunmSortService
    {
    }
}
