// Stand-in for Amazon's MWS Products client library (MarketplaceWebServiceProducts): the members
// the program calls, answered from the products the stand-in server (stubs/PlatformServer) holds.
namespace MarketplaceWebServiceProducts.Model
{
    public class GetCompetitivePricingForSKURequest
    {
        public string SellerId { get; set; }
        public string MarketplaceId { get; set; }
        public SellerSKUListType SellerSKUList { get; set; }
    }
}
