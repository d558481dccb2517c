/*
 * When the embedded browser form closes, hands its DTO to the service to save the download tasks;
 * the view is not called back.
 */
using NetShopClientService;
using NetShopClientIView;
using NetShopClientDTO;

namespace NetShopClientPresenter
{
    public class WebBrowserNavigatorPresenter : BasePresenter
    {
        private IWebBrowserNavigatorView view;
        private WebBrowserNavigatorService service;

        public WebBrowserNavigatorPresenter(IWebBrowserNavigatorView view)
        {
            this.view = view;
            service = new WebBrowserNavigatorService();
        }
        public void OnFormClosing(WebBrowserNavigatorDTO webBrowserNavigatorDTO)
        {
            service.SaveDownloadTask(webBrowserNavigatorDTO);
        }
    }
}
