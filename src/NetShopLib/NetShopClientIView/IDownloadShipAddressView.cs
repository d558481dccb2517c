namespace NetShopClientIView
{
    /// <summary>
    /// The screen downloading a shop's addresses (and freight templates).
    /// </summary>
    public interface IDownloadShipAddressView
    {
    }
}
