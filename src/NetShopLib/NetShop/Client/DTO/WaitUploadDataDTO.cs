namespace NetShop.Client.DTO
{
    /// <summary>
    /// A record waiting to be uploaded to its shop.
    /// </summary>
    public class WaitUploadDataDTO
    {
        public int ShopId { get; set; }
        public string ShopName { get; set; }
        /// <summary>
        /// What is uploaded: 1 products, 2 orders.
        /// </summary>
        public int ContentType { get; set; }
        /// <summary>
        /// The record uploaded (for orders, bill_order.id).
        /// </summary>
        public int UploadEntityId { get; set; }
        /// <summary>
        /// The operation's own record (for a shipping, bill_sendGoodsOperation.id).
        /// </summary>
        public int OperateId { get; set; }
        public string DataOperateCode { get; set; }
        public string DataName { get; set; }
        public string OperateName { get; set; }
    }
}
