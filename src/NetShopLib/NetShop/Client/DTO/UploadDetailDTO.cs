using System;
using System.Collections.Generic;
using NetShop.OperateUtil;

namespace NetShop.Client.DTO
{
    /// <summary>
    /// The details of an upload task (the records of a task that gathers many), and the details
    /// chosen for a start, stop, restart or delete with their states. RefreshTime is when the
    /// details were last read, for the changes since then.
    /// </summary>
    public class UploadDetailDTO
    {
        public UploadDetailDTO()
        {
            DicUploadDetailIdAndUploadState = new Dictionary<int, UploadStateEnum>();
            LstUploadDetailIds = new List<int>();
        }

        public string CurrentUploadTaskId { get; set; }
        public DateTime RefreshTime { get; set; }
        public Dictionary<int, UploadStateEnum> DicUploadDetailIdAndUploadState { get; set; }
        public List<int> LstUploadDetailIds { get; set; }

        /// <summary>
        /// What the task uploads, and the shop it belongs to (as the shop copy asks for them).
        /// </summary>
        public NetShopEngine.ContentTypeEnum CurrentContentType { get; set; }
        public int ShopId { get; set; }
    }
}
