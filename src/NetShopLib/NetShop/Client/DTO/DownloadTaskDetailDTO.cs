namespace NetShop.Client.DTO
{
    /// <summary>
    /// One record a download task takes (sys_downloadTaskDetail): its key on the platform (the
    /// product's id or the order's code) and a name to show.
    /// </summary>
    public class DownloadTaskDetailDTO
    {
        public string DataKey { get; set; }
        public string DataName { get; set; }
    }
}
