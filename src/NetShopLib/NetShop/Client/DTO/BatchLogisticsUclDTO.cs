namespace NetShop.Client.DTO
{
    /// <summary>
    /// The one shipping setting for a batch of orders: courier, kind of sending, the sender's
    /// address, and whether the shipping is queued for upload.
    /// </summary>
    public class BatchLogisticsUclDTO
    {
        public int ShipCompanyId { get; set; }
        public string LogisticsCompany { get; set; }
        /// <summary>
        /// A LogisticsTypeEnum value.
        /// </summary>
        public int LogisticsType { get; set; }
        public int DeliveryAddressId { get; set; }
        public bool IsUpload { get; set; }
    }
}
