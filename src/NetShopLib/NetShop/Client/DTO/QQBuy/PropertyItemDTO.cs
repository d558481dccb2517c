namespace NetShop.Client.DTO.QQBuy
{
    /// <summary>
    /// A property of a QQ buy product on its edit view (a qq_itemProperty row).
    /// </summary>
    public class PropertyItemDTO
    {
        public string Name { get; set; }
        /// <summary>
        /// The category property (sys_sysProperty id).
        /// </summary>
        public int? PropertyId { get; set; }
        public string Value { get; set; }
    }
}
