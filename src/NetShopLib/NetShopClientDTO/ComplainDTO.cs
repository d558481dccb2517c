namespace NetShopClientDTO
{
    /// <summary>
    /// A complaint about an order (bill_complain) as the complaint screen files it.
    /// </summary>
    public class ComplainDTO
    {
        /// <summary>
        /// 0 for a new complaint.
        /// </summary>
        public int ComplainId { get; set; }
        public int ShopId { get; set; }
        public int OrderId { get; set; }
        public string OrderCode { get; set; }
        public string BuyerNick { get; set; }
        /// <summary>
        /// The type's value in the list of complaint types ("tslx" of platform 0).
        /// </summary>
        public int ComplainTypeId { get; set; }
        public string ComplainType { get; set; }
        /// <summary>
        /// The shop's platform's value of the type.
        /// </summary>
        public int SysComplainValue { get; set; }
        public string Content { get; set; }
        public string ComplainCode { get; set; }
        public string ComplainState { get; set; }
    }
}
