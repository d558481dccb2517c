using System;
using System.Collections.Generic;
using NetShopEngine;

namespace NetShop.Client.DTO
{
    /// <summary>
    /// The records of a download task that the detail list shows: of one state (0 for all), a page
    /// at a time; the chosen records with their states for the actions; LastRefreshTime is when
    /// the list was last read.
    /// </summary>
    public class DownloadDetailDTO
    {
        public DownloadDetailDTO()
        {
            DicDownloadDetailIdAndDownloadState = new Dictionary<int, DownloadStateEnum>();
            LstDownloadDetailIds = new List<int>();
        }

        public int TaskId { get; set; }
        public int State { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public DateTime LastRefreshTime { get; set; }
        public Dictionary<int, DownloadStateEnum> DicDownloadDetailIdAndDownloadState { get; set; }
        public List<int> LstDownloadDetailIds { get; set; }
    }
}
