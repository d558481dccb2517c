namespace NetShopClientDTO
{
    /// <summary>
    /// The downloads of a shop chosen in the browser window, queued when it closes.
    /// </summary>
    public class WebBrowserNavigatorDTO
    {
        public int ShopId { get; set; }
        public bool DownloadProduct { get; set; }
        public bool DownloadOrder { get; set; }
    }
}
