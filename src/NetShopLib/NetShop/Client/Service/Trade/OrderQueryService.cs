namespace NetShop.Client.Service.Trade
{
    /// <summary>
    /// The order query screen: its shop list is BaseService.GetShopList.
    /// </summary>
    public class OrderQueryService : BaseService
    {
    }
}
