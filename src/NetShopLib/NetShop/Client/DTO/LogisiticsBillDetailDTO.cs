namespace NetShop.Client.DTO
{
    /// <summary>
    /// A courier bill (bill_logistics): the waybill of an order, or of a parcel without one, with
    /// its receiver, courier company, waybill number, template and sender address.
    /// </summary>
    public class LogisiticsBillDetailDTO
    {
        public int Id { get; set; }
        public int ShopId { get; set; }
        public int OrderId { get; set; }
        public string OrderCode { get; set; }
        public int ShipCompanyId { get; set; }
        public string LogisticsCompany { get; set; }
        public string LogisticsNo { get; set; }
        public int ShipTemplateId { get; set; }
        public int DeliveryAddressId { get; set; }
        public string ReceiverName { get; set; }
        public string ReceiverDistrict { get; set; }
        public string ReceiverStreetAddress { get; set; }
        public string ReceiverZip { get; set; }
        public string ReceiverPhone { get; set; }
        public string ReceiverMobile { get; set; }
        public string Remark { get; set; }
        public bool IsPrint { get; set; }
    }
}
