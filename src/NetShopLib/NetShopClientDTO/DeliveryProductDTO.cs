namespace NetShopClientDTO
{
    /// <summary>
    /// Sending one order: the order and receiver, the sender's address and the courier.
    /// </summary>
    public class DeliveryProductDTO
    {
        public int OrderId { get; set; }
        public string OrderCode { get; set; }
        public int ShopId { get; set; }
        public string BuyerNick { get; set; }
        public string ReceiverInfo { get; set; }
        public int DeliveryAddressId { get; set; }
        public string DeliveryAddress { get; set; }
        public int ShipCompanyId { get; set; }
        public string LogisticsCompany { get; set; }
        public string LogisticsNo { get; set; }
        /// <summary>
        /// A LogisticsTypeEnum value.
        /// </summary>
        public int LogisticsType { get; set; }
        /// <summary>
        /// A value of the dictionary "yjsd".
        /// </summary>
        public string ExpectedArriveTime { get; set; }
        public string SellerMessage { get; set; }
        public bool IsUpload { get; set; }
    }
}
