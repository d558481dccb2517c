namespace NetShop.Client.Controller
{
    /// <summary>
    /// Base of the controllers of the built-in browser.
    /// </summary>
    public class WebBrowserController : BaseController
    {
    }
}
