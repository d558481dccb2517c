// Stand-in for Amazon's MWS Products client library (MarketplaceWebServiceProducts): the members
// the program calls, answered from the products the stand-in server (stubs/PlatformServer) holds.
namespace MarketplaceWebServiceProducts.Model
{
    public class Product
    {
        public IdentifierType Identifiers { get; set; }
        public AttributeSetList AttributeSets { get; set; }

        public bool IsSetIdentifiers()
        {
            return Identifiers != null;
        }

        public bool IsSetAttributeSets()
        {
            return AttributeSets != null;
        }
    }
}
