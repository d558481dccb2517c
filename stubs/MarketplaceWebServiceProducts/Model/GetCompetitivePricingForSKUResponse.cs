// Stand-in for Amazon's MWS Products client library (MarketplaceWebServiceProducts): the members
// the program calls, answered from the products the stand-in server (stubs/PlatformServer) holds.
using System.Collections.Generic;

namespace MarketplaceWebServiceProducts.Model
{
    public class GetCompetitivePricingForSKUResponse
    {
        public GetCompetitivePricingForSKUResponse()
        {
            GetCompetitivePricingForSKUResult = new List<GetCompetitivePricingForSKUResult>();
        }

        public List<GetCompetitivePricingForSKUResult> GetCompetitivePricingForSKUResult { get; set; }
    }
}
