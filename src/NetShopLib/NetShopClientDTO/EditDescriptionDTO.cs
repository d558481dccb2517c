namespace NetShopClientDTO
{
    /// <summary>
    /// The description of a product in the batch description editor. TmpDescription holds the
    /// previewed change; saving puts it into Description when it is not empty.
    /// </summary>
    public class EditDescriptionDTO
    {
        /// <summary>
        /// The product (sp_item id).
        /// </summary>
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string TmpDescription { get; set; }

        /// <summary>
        /// What the last search found, e.g. "查找到2个".
        /// </summary>
        public string MatchInfo { get; set; }
    }
}
