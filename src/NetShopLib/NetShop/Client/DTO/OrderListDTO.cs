using System;

namespace NetShop.Client.DTO
{
    /// <summary>
    /// A query of the order list. ShopId 0 means every shop of the user, State -1 every state,
    /// PageSize 0 every row.
    /// </summary>
    public class OrderListDTO
    {
        public OrderListDTO()
        {
            State = -1;
        }

        public int ShopId { get; set; }
        public int State { get; set; }
        public string OrderCode { get; set; }
        public string BuyerNick { get; set; }
        public DateTime? TradeTimeStart { get; set; }
        public DateTime? TradeTimeEnd { get; set; }
        /// <summary>
        /// An OnlineOrderTypeEnum value.
        /// </summary>
        public int OnlineOrderType { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }
}
