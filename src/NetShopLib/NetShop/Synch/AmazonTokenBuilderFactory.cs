using DataUtil;
using NetShop.Amazon;

namespace NetShop.Synch
{
    /// <summary>
    /// Makes the token of an Amazon shop (a sys_shop row) for its calls to the marketplace.
    /// </summary>
    public static class AmazonTokenBuilderFactory
    {
        /// <summary>
        /// The marketplace of the shops: Amazon China.
        /// </summary>
        public const string MarketplaceId = "AAHKV2X7AFYLW";

        public static AmazonToken BuilderAmazonToken(Entity shop)
        {
            return new AmazonToken
            {
                MerchantId = shop.GetString("sellerId"),
                MarketplaceId = MarketplaceId,
                AccessKey = shop.GetString("appKey"),
                SecretKey = shop.GetString("appSecret")
            };
        }
    }
}
