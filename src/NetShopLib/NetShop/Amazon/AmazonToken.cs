namespace NetShop.Amazon
{
    /// <summary>
    /// What an Amazon shop's calls to the marketplace service are made with: the seller
    /// (MerchantId), the marketplace, and the shop's access keys.
    /// </summary>
    public class AmazonToken
    {
        public string MerchantId { get; set; }
        public string MarketplaceId { get; set; }
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
    }
}
