namespace NetShop.Client.DTO
{
    /// <summary>
    /// A product of an order as the courier bill shows it: its short title and the invoice title.
    /// </summary>
    public class LoginsiticsBillProDTO
    {
        public int BillOrderId { get; set; }
        public string ProductName { get; set; }
        public string ShortTitle { get; set; }
        public string InvoiceTitle { get; set; }
    }
}
