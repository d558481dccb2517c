using System;
using System.Collections.Generic;
using MarketplaceWebServiceProducts;
using MarketplaceWebServiceProducts.Model;
using NetShopEngine;

namespace NetShop.Amazon
{
    /// <summary>
    /// Asks Amazon's Products service (MarketplaceWebServiceProducts) about a shop's listings.
    /// </summary>
    public class AmazonGetProductData
    {
        private static MarketplaceWebServiceProductsClient NewClient(AmazonToken token)
        {
            MarketplaceWebServiceProductsConfig config = new MarketplaceWebServiceProductsConfig();
            config.ServiceURL = PlatformApi.SiteUrl(SysInfoGetter.GetSysNameByEnum(SysInfoEnum.AMAZON));
            return new MarketplaceWebServiceProductsClient(token.AccessKey, token.SecretKey, "NetShop", "1.0", config);
        }

        /// <summary>
        /// The listings of the seller's SKUs, one result per SKU.
        /// </summary>
        public List<GetCompetitivePricingForSKUResult> GetCompetitivePricingForSKU(GetCompetitivePricingForSKURequest request, AmazonToken token)
        {
            return NewClient(token).GetCompetitivePricingForSKU(request).GetCompetitivePricingForSKUResult;
        }

        /// <summary>
        /// The catalogue's products of the ASINs, one result per ASIN. With isThrow false a failed
        /// call is logged and gives an empty list.
        /// </summary>
        public List<GetMatchingProductResult> GetMatchingProduct(GetMatchingProductRequest request, AmazonToken token, bool isThrow)
        {
            try
            {
                return NewClient(token).GetMatchingProduct(request).GetMatchingProductResult;
            }
            catch (Exception ex)
            {
                if (isThrow)
                {
                    throw;
                }
                ExceptionLog.WriteLog(ex);
                return new List<GetMatchingProductResult>();
            }
        }
    }
}
