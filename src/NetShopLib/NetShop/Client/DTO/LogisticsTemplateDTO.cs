using System.Data;

namespace NetShop.Client.DTO
{
    /// <summary>
    /// A courier-bill template (sys_shipTemplate): the label's size and the fields printed on it
    /// (sys_shipTemplateItem), sizes and positions in millimetres. A system template (IsBase) is the
    /// pattern of a courier company; the user's own templates are copies of one (PrototypeId).
    /// </summary>
    public class LogisticsTemplateDTO
    {
        public LogisticsTemplateDTO()
        {
            IsShow = true;
            LabelShow = new LoginsiticsLabelShowDTO();
        }

        /// <summary>
        /// The template's id.
        /// </summary>
        public int LogisticsId { get; set; }
        public string Name { get; set; }
        public int ShipCompanyId { get; set; }
        /// <summary>
        /// The system template this one was copied from (0 for a system template).
        /// </summary>
        public int PrototypeId { get; set; }
        public bool IsBase { get; set; }
        /// <summary>
        /// Whether the print screens offer the template.
        /// </summary>
        public bool IsShow { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public LoginsiticsLabelShowDTO LabelShow { get; set; }
        /// <summary>
        /// The printed fields (name, fieldName, posX, posY, width, height, remark); null when the
        /// template was listed without them.
        /// </summary>
        public DataTable Items { get; set; }
    }
}
