namespace NetShop.Client.DTO
{
    /// <summary>
    /// The order download form's data; its lists come from DownloadOrderService, so it holds
    /// nothing yet.
    /// </summary>
    public class DownLoadOrderDTO
    {
    }
}
