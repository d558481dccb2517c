namespace NetShop.Client.DTO
{
    /// <summary>
    /// What is saved on one order when it is sent: the seller's message and the waybill.
    /// </summary>
    public class OrderSaveMessageDTO
    {
        public int OrderId { get; set; }
        public string OrderCode { get; set; }
        public string SellerMessage { get; set; }
        public int ShipCompanyId { get; set; }
        public string LogisticsCompany { get; set; }
        public string LogisticsNo { get; set; }
    }
}
