// Stand-in for Amazon's MWS Products client library (MarketplaceWebServiceProducts): the members
// the program calls, answered from the products the stand-in server (stubs/PlatformServer) holds.
using System.Collections.Generic;

namespace MarketplaceWebServiceProducts.Model
{
    public class GetMatchingProductResponse
    {
        public GetMatchingProductResponse()
        {
            GetMatchingProductResult = new List<GetMatchingProductResult>();
        }

        public List<GetMatchingProductResult> GetMatchingProductResult { get; set; }
    }
}
