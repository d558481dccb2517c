// Stand-in for Amazon's MWS Products client library (MarketplaceWebServiceProducts): the members
// the program calls, answered from the products the stand-in server (stubs/PlatformServer) holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using MarketplaceWebServiceProducts.Model;
using Newtonsoft.Json.Linq;

namespace MarketplaceWebServiceProducts
{
    /// <summary>
    /// The Products service. The server's "products" collection holds one record per listing:
    /// sellerId, sku, asin and smallImage (the URL of its small picture).
    /// </summary>
    public class MarketplaceWebServiceProductsClient
    {
        private readonly string serviceUrl;

        public MarketplaceWebServiceProductsClient(string accessKey, string secretKey, string applicationName, string applicationVersion, MarketplaceWebServiceProductsConfig config)
        {
            serviceUrl = config.ServiceURL.EndsWith("/") ? config.ServiceURL : config.ServiceURL + "/";
        }

        /// <summary>
        /// One result per SKU of the seller: the listed product, or status ClientError when the
        /// seller has no such SKU.
        /// </summary>
        public GetCompetitivePricingForSKUResponse GetCompetitivePricingForSKU(GetCompetitivePricingForSKURequest request)
        {
            GetCompetitivePricingForSKUResponse response = new GetCompetitivePricingForSKUResponse();
            foreach (string sku in request.SellerSKUList.SellerSKU)
            {
                JObject found = FindFirst("sellerId=" + Uri.EscapeDataString(request.SellerId ?? "") + "&sku=" + Uri.EscapeDataString(sku));
                response.GetCompetitivePricingForSKUResult.Add(new GetCompetitivePricingForSKUResult { SellerSKU = sku, Status = found == null ? "ClientError" : "Success", Product = ToProduct(found) });
            }
            return response;
        }

        /// <summary>
        /// One result per ASIN: the catalogue's product, or status ClientError for an unknown ASIN.
        /// </summary>
        public GetMatchingProductResponse GetMatchingProduct(GetMatchingProductRequest request)
        {
            GetMatchingProductResponse response = new GetMatchingProductResponse();
            foreach (string asin in request.ASINList.ASIN)
            {
                JObject found = FindFirst("asin=" + Uri.EscapeDataString(asin));
                response.GetMatchingProductResult.Add(new GetMatchingProductResult { ASIN = asin, Status = found == null ? "ClientError" : "Success", Product = ToProduct(found) });
            }
            return response;
        }

        private static Product ToProduct(JObject record)
        {
            if (record == null)
            {
                return null;
            }
            Product product = new Product();
            product.Identifiers = new IdentifierType { MarketplaceASIN = new ASINIdentifier { ASIN = (string)record["asin"] } };
            string image = (string)record["smallImage"];
            product.AttributeSets = new AttributeSetList { ItemAttributes = new ItemAttributes { SmallImage = string.IsNullOrEmpty(image) ? null : new Image { URL = image } } };
            return product;
        }

        private JObject FindFirst(string query)
        {
            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(serviceUrl + "store/products?" + query);
            http.Proxy = null;
            using (WebResponse r = http.GetResponse())
            using (StreamReader reader = new StreamReader(r.GetResponseStream(), Encoding.UTF8))
            {
                JArray list = JArray.Parse(reader.ReadToEnd());
                return list.Count == 0 ? null : (JObject)list[0];
            }
        }
    }
}
