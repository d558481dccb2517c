namespace NetShop.Client.DTO
{
    /// <summary>
    /// A record waiting to be uploaded to its shop.
    /// </summary>
    public class WaitUploadDataDTO
    {
    }
}
