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
        /// <summary>
        /// The province and city, as the sender's address starts.
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// The name the sender signs with.
        /// </summary>
        public string DeliveryName { get; set; }
        /// <summary>
        /// The sender's own texts of a label (Custom1 to Custom3); the address library keeps none.
        /// </summary>
        public string Custom1 { get; set; }
        public string Custom2 { get; set; }
        public string Custom3 { get; set; }
    }
}
