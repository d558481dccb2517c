namespace NetShopClientDTO
{
    /// <summary>
    /// The rating of one order: every product of it gets the same rating.
    /// </summary>
    public class AppraiseDTO
    {
        public int OrderId { get; set; }
        /// <summary>
        /// A value of the dictionary "pjdj".
        /// </summary>
        public string AppraiseLevel { get; set; }
        /// <summary>
        /// A value of the dictionary "cpyy".
        /// </summary>
        public string BadReason { get; set; }
        public string Content { get; set; }
    }
}
