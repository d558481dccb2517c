namespace NetShopClientDTO
{
    /// <summary>
    /// The presenters' name for a download task to be queued.
    /// </summary>
    public class DownloadTaskDTO : NetShop.Client.DTO.DownloadTaskDTO
    {
    }
}
