namespace NetShopClientDTO
{
    /// <summary>
    /// A user setting chosen on the guide window.
    /// </summary>
    public class NavigateDTO
    {
        public string SectionGroup { get; set; }
        public string Section { get; set; }
        public string ConfigKey { get; set; }
        public string ConfigValue { get; set; }
    }
}
