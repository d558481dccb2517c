using System.Collections.Generic;
using NetShopClientDTO;

namespace NetShopClientIView
{
    /// <summary>
    /// The trade list with the number of orders of each entry.
    /// </summary>
    public interface ITradeView
    {
        void AfterInitializeCount(Dictionary<TradeDTO, int> list);
    }
}
