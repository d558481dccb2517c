using System.Collections.Generic;
using DataUtil;
using NetShopClientDTO;

namespace NetShopClientService
{
    /// <summary>
    /// The counts of the trade list's entries.
    /// </summary>
    public class TradeService : BaseService
    {
        /// <summary>
        /// The number of the user's orders of each entry.
        /// </summary>
        public Dictionary<TradeDTO, int> GetCounts(List<TradeDTO> lstTradeDTO)
        {
            Dictionary<TradeDTO, int> counts = new Dictionary<TradeDTO, int>();
            foreach (TradeDTO dto in lstTradeDTO)
            {
                counts[dto] = DbUtil.GetIntBySql("select count(*) from bill_order o inner join sys_shop s on s.id=o.shopId where s.isDelete=0 and s.sszgUserName={0}"
                    + " and ({1}=0 or o.shopId={1}) and ({2}=-1 or o.state={2})", UserName, dto.ShopId, dto.State);
            }
            return counts;
        }
    }
}
