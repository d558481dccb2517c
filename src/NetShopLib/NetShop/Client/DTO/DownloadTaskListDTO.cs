using System;

namespace NetShop.Client.DTO
{
    /// <summary>
    /// What the download task list shows: the tasks of a shop (0 for all) and content type (0 for
    /// all), in the list or in the recycle bin; LastRefreshTime is when the list was last read.
    /// </summary>
    public class DownloadTaskListDTO
    {
        public int ShopId { get; set; }
        public int ContentType { get; set; }
        public bool IsDelete { get; set; }
        public DateTime LastRefreshTime { get; set; }
    }
}
