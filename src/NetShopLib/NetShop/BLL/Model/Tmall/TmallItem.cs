using Newtonsoft.Json;

namespace NetShop.BLL.Model.Tmall
{
    /// <summary>
    /// A product as it is sent to Tmall (a record of the Taobao platform's items, itemType "tmall").
    /// </summary>
    public class TmallItem
    {
        /// <summary>
        /// The id Tmall gave the product at an earlier upload, which the new one replaces; null
        /// for a product sent the first time.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("itemType")]
        public string ItemType { get { return "tmall"; } }

        /// <summary>
        /// The seller (the shop's sellerId).
        /// </summary>
        [JsonProperty("sellerId")]
        public string SellerId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// The seller's code of the product.
        /// </summary>
        [JsonProperty("outerId")]
        public string OuterId { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("num")]
        public int Num { get; set; }

        /// <summary>
        /// The platform's key of the product's category.
        /// </summary>
        [JsonProperty("cid")]
        public string Cid { get; set; }

        [JsonProperty("desc")]
        public string Desc { get; set; }
    }
}
