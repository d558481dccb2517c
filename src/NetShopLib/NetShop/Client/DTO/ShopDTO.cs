namespace NetShop.Client.DTO
{
    /// <summary>
    /// A shop of the signed-in user (a row of sys_shop).
    /// </summary>
    public class ShopDTO
    {
        public int Id { get; set; }
        public int SysId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The account of the shop on its platform.
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// The shop's number on its platform.
        /// </summary>
        public string SellerId { get; set; }
        public string AppKey { get; set; }
        public string AppSecret { get; set; }
        /// <summary>
        /// The third key of an Amazon shop.
        /// </summary>
        public string AwsSecret { get; set; }
        public string Remark { get; set; }
    }
}
