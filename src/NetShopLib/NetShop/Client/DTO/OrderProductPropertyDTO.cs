using System;

namespace NetShop.Client.DTO
{
    /// <summary>
    /// A product of an order read from an import file (a row of bill_orderProduct); productId is
    /// the local product it was matched to, null when none.
    /// </summary>
    public class OrderProductPropertyDTO
    {
        public int bill_order_id { get; set; }
        public string orderCode { get; set; }
        public string productName { get; set; }
        public int? productId { get; set; }
        public string photo { get; set; }
        public int productState { get; set; }
        public string skuOuterCode { get; set; }
        public string productSellProperty { get; set; }
        public string invoiceRequirement { get; set; }
        public string buyerSelectedInvoiceCategory { get; set; }
        public string invoiceTitle { get; set; }
        public string invoiceInformation { get; set; }
        public decimal price { get; set; }
        public int nums { get; set; }
        public decimal adjustFee { get; set; }
        public decimal totalPrice { get; set; }
        public decimal curAdjustFee { get; set; }
        public decimal curTotalPrice { get; set; }
        public DateTime modifyTime { get; set; }
    }
}
