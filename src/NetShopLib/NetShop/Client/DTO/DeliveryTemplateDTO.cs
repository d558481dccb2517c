namespace NetShop.Client.DTO
{
    /// <summary>
    /// A delivery-note template (sys_deliveryTemplate): the columns of the delivery-note table that
    /// a note prints, joined by commas. System templates come with the program.
    /// </summary>
    public class DeliveryTemplateDTO
    {
        public DeliveryTemplateDTO()
        {
            IsShow = true;
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsSystem { get; set; }
        public bool IsShow { get; set; }
        public string ColumnNames { get; set; }
    }
}
