using DataUtil;

namespace NetShop.Amazon.Domain
{
    /// <summary>
    /// The keys an Amazon shop signs its calls with: seller id, access key, secret key and the
    /// AWS secret (the shop's sellerId, appKey, appSecret, awsSecret).
    /// </summary>
    public class AmazonAccount
    {
        public string SellerId { get; set; }
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string AwsSecret { get; set; }

        public static AmazonAccount FromShop(Entity shop)
        {
            return new AmazonAccount
            {
                SellerId = shop.GetString("sellerId"),
                AccessKey = shop.GetString("appKey"),
                SecretKey = shop.GetString("appSecret"),
                AwsSecret = shop.GetString("awsSecret")
            };
        }
    }
}
