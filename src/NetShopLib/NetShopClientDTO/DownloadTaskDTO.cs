namespace NetShopClientDTO
{
    /// <summary>
    /// The presenters' name for a download task to be queued, with the conditions of a complaint
    /// download.
    /// </summary>
    public class DownloadTaskDTO : NetShop.Client.DTO.DownloadTaskDTO
    {
        /// <summary>
        /// The complaints' type (its name, "tslx"); empty for all.
        /// </summary>
        public string ComplainType { get; set; }

        /// <summary>
        /// The complaints' state by the platform's code ("tszt"); empty for all.
        /// </summary>
        public string ComplainState { get; set; }
    }
}
