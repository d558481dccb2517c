namespace NetShopClientService
{
    /// <summary>
    /// The presenters' name for the picture check results service.
    /// </summary>
    public class CheckPicInfoRsltService : NetShop.Client.Service.ImageInfoService
    {
    }
}
