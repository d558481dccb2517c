namespace NetShopClientService
{
    /// <summary>
    /// The presenters' name for the service of printing a courier bill.
    /// </summary>
    public class LogisiticsBillPrintService : NetShop.Client.Service.LogisiticsBillPrintService
    {
    }
}
