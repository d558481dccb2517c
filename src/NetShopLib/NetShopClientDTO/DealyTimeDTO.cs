using System;

namespace NetShopClientDTO
{
    /// <summary>
    /// Giving the buyer of a sent order more days before the receipt is taken as confirmed.
    /// </summary>
    public class DealyTimeDTO
    {
        public int OrderId { get; set; }
        public string OrderCode { get; set; }
        public string BuyerNick { get; set; }
        public DateTime? ReceiveEndTime { get; set; }
        public int DelayDays { get; set; }
    }
}
