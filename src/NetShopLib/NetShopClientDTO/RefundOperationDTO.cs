using System.Data;

namespace NetShopClientDTO
{
    /// <summary>
    /// Agreeing to a refund: the refund, and the address the buyer sends the goods back to when
    /// they must be returned.
    /// </summary>
    public class RefundOperationDTO : RefundBaseDTO
    {
        public int GoodsStatus { get; set; }
        public int RefundState { get; set; }
        /// <summary>
        /// The shop's sender addresses (sys_deliveryAddress: id, contact).
        /// </summary>
        public DataTable Addresses { get; set; }
        public int DeliveryAddressId { get; set; }
        public string Message { get; set; }
    }
}
