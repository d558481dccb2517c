namespace NetShop.Client.DTO
{
    /// <summary>
    /// A download task to be queued for a shop (sys_downloadTask).
    /// </summary>
    public class DownloadTaskDTO
    {
        public int ShopId { get; set; }
        /// <summary>
        /// What is downloaded: 1 products, 2 orders.
        /// </summary>
        public int ContentType { get; set; }
    }
}
