namespace NetShop.Client.DTO
{
    /// <summary>
    /// A property value of a platform category, copied onto products in a batch edit: the
    /// products take the category and its values.
    /// </summary>
    public class EditSortPropertyDTO
    {
        /// <summary>
        /// The platform category (sys_sysSort id).
        /// </summary>
        public int SortId { get; set; }

        public int PropertyId { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
