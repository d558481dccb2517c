// Stand-in for Amazon's MWS Products client library (MarketplaceWebServiceProducts): the members
// the program calls, answered from the products the stand-in server (stubs/PlatformServer) holds.
namespace MarketplaceWebServiceProducts.Model
{
    public class Image
    {
        public string URL { get; set; }
    }
}
