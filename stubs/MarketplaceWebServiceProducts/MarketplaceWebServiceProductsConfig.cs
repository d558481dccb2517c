// Stand-in for Amazon's MWS Products client library (MarketplaceWebServiceProducts): the members
// the program calls, answered from the products the stand-in server (stubs/PlatformServer) holds.
namespace MarketplaceWebServiceProducts
{
    /// <summary>
    /// Where the Products service is (the Amazon site of the stand-in server).
    /// </summary>
    public class MarketplaceWebServiceProductsConfig
    {
        public string ServiceURL { get; set; }
    }
}
