using System;
using NetShop.OperateUtil;

namespace NetShop.Client.DTO
{
    /// <summary>
    /// What the upload task list shows: the tasks of a shop (all the user's shops when empty), of
    /// a content type (all when empty) and of a node, one page at a time; RefreshTime is when the
    /// list was last read, for the changes since then.
    /// </summary>
    public class UploadTaskListDTO
    {
        public UploadTaskListDTO()
        {
            PageIndex = 1;
            PageSize = 50;
        }

        public string ShopId { get; set; }
        public string ContentType { get; set; }
        public NodeUploadStateEnum UploadState { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public DateTime RefreshTime { get; set; }
    }
}
