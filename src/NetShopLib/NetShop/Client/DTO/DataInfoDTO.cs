namespace NetShop.Client.DTO
{
    /// <summary>
    /// The signed-in user's download and upload figures.
    /// </summary>
    public class DataInfoDTO
    {
        public int DownloadTaskCount { get; set; }
        public int UploadTaskCount { get; set; }
    }
}
