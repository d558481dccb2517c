namespace NetShopClientIView
{
    /// <summary>
    /// The browser window.
    /// </summary>
    public interface IWebBrowserNavigatorView
    {
    }
}
