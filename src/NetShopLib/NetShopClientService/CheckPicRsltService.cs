namespace NetShopClientService
{
    /// <summary>
    /// The presenters' name for the picture check results service.
    /// </summary>
    public class CheckPicRsltService : NetShop.Client.Service.ImageInfoService
    {
    }
}
