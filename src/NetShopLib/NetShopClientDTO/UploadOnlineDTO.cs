using NetShopEngine;

namespace NetShopClientDTO
{
    /// <summary>
    /// The upload task to run (sys_uploadTaskDetail.id) and the browser it runs in.
    /// </summary>
    public class UploadOnlineDTO
    {
        public int TaskId { get; set; }
        public MyWebBrowser WB { get; set; }
    }
}
