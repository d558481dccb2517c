/*
 * A plain holder for one imported order with no logic: every member is a settable auto-property,
 * and orderProducts carries the order's products, which point back to it through their own
 * orderCode and bill_order_id.
 */
using System;
using System.Collections.Generic;

namespace NetShop.Client.DTO
{
    /// <summary>
    /// An order read from an import file (a row of bill_order) with its products.
    /// </summary>
    public class OrderPropertyDTO
    {
        public string orderCode { get; set; }
        public int shopId { get; set; }
        public int billType { get; set; }
        /// <summary>
        /// Nullable, so an order with no trade or payment time can hold no value rather than a
        /// default date.
        /// </summary>
        public DateTime? tradeTime { get; set; }
        public DateTime? payTime { get; set; }
        public int state { get; set; }
        public string buyerNick { get; set; }
        public string buyerPhone { get; set; }
        public string buyerEmail { get; set; }
        public string buyerMessage { get; set; }
        public string buyerIMAccount { get; set; }
        public decimal postFee { get; set; }
        public decimal payment { get; set; }
        public decimal totalFee { get; set; }
        public decimal curPayment { get; set; }
        public string tradeCode { get; set; }
        public string payAcount { get; set; }
        public int payAcountType { get; set; }
        public int shippingType { get; set; }
        public string logisticsCompany { get; set; }
        public string logisticsNo { get; set; }
        public string receiverName { get; set; }
        public string receiverStreetAddress { get; set; }
        public string receiverDistrict { get; set; }
        /// <summary>
        /// Nullable beside the district text, so an order can keep the text without an id.
        /// </summary>
        public int? receiverDistrictID { get; set; }
        public string receiverPhone { get; set; }
        public string receiverMobile { get; set; }
        public string sellerMessage { get; set; }
        public string orderRemark { get; set; }
        public string renrafenUserName { get; set; }
        public DateTime modifyTime { get; set; }
        /// <summary>
        /// The class never creates this list, so it stays null until one is assigned; code that
        /// reads it must check for that first.
        /// </summary>
        public List<OrderProductPropertyDTO> orderProducts { get; set; }
    }
}
