using NetShopClientDTO;

namespace NetShopClientService
{
    /// <summary>
    /// Service of the browser window.
    /// </summary>
    public class WebBrowserNavigatorService : BaseService
    {
        /// <summary>
        /// Queues the chosen downloads of the shop (none when no shop is chosen).
        /// </summary>
        public void SaveDownloadTask(WebBrowserNavigatorDTO dto)
        {
            if (dto.ShopId <= 0) return;
            new NetShop.Client.Service.ShopService().CreateDownloadTaskAfterNewShop(dto.ShopId, dto.DownloadProduct, dto.DownloadOrder);
        }
    }
}
