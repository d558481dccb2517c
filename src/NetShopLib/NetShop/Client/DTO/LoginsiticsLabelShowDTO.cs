namespace NetShop.Client.DTO
{
    /// <summary>
    /// Which parts of each product a courier-bill template prints in its goods text.
    /// </summary>
    public class LoginsiticsLabelShowDTO
    {
        public bool proNameIsShow { get; set; }
        public bool proShortNameIsShow { get; set; }
        public bool proCodeIsShow { get; set; }
        public bool ProSellPropertyIsShow { get; set; }
        public bool proNumsIsShow { get; set; }
    }
}
