// Stand-in for Amazon's MWS Products client library (MarketplaceWebServiceProducts): the members
// the program calls, answered from the products the stand-in server (stubs/PlatformServer) holds.
namespace MarketplaceWebServiceProducts.Model
{
    /// <summary>
    /// The answer for one ASIN: Status "Success" with its product, or "ClientError" without one.
    /// </summary>
    public class GetMatchingProductResult
    {
        public string ASIN { get; set; }
        public string Status { get; set; }
        public Product Product { get; set; }

        public bool IsSetProduct()
        {
            return Product != null;
        }
    }
}
