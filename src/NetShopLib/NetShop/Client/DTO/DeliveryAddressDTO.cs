namespace NetShop.Client.DTO
{
    /// <summary>
    /// A delivery or return address of a shop (sys_deliveryAddress).
    /// </summary>
    public class DeliveryAddressDTO
    {
        public const int Delivery = 1;
        public const int Return = 2;

        public int Id { get; set; }
        public int ShopId { get; set; }
        /// <summary>
        /// Delivery (1) or return (2) address.
        /// </summary>
        public int AddressType { get; set; }
        public string Contact { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string StreetAddress { get; set; }
        public string Zip { get; set; }
        public string Telephone { get; set; }
        public string Mobile { get; set; }
        public string CompanyName { get; set; }
    }
}
