using System;

namespace NetShop.Client.DTO
{
    /// <summary>
    /// The rating of one order product, with the product's picture.
    /// </summary>
    public class AppraiseDetailDTO
    {
        public int OrderProductId { get; set; }
        public string ProductName { get; set; }
        public decimal Price { get; set; }
        public byte[] Photo { get; set; }
        public string AppraiseLevel { get; set; }
        public string BadReason { get; set; }
        public string Content { get; set; }
        public DateTime? AppraiseTime { get; set; }
    }
}
