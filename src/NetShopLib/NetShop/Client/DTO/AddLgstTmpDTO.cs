namespace NetShop.Client.DTO
{
    /// <summary>
    /// A new courier-bill template: its name and courier company, copied from the company's system
    /// template (or the one PrototypeId names).
    /// </summary>
    public class AddLgstTmpDTO
    {
        public AddLgstTmpDTO()
        {
            LogisticsTemplateDTO = new LogisticsTemplateDTO();
        }

        public LogisticsTemplateDTO LogisticsTemplateDTO { get; set; }
    }
}
