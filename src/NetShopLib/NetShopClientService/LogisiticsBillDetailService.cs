namespace NetShopClientService
{
    /// <summary>
    /// The presenters' name for the service of a courier bill and its goods.
    /// </summary>
    public class LogisiticsBillDetailService : NetShop.Client.Service.LogisiticsBillDetailService
    {
    }
}
