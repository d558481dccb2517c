/*
 * Asks TradeService for a count per trade category and passes the resulting dictionary, keyed by
 * TradeDTO, to the view.
 */
using System.Collections.Generic;
using NetShopClientIView;
using NetShopClientService;
using NetShopClientDTO;
using DataUtil;

namespace NetShopClientPresenter
{
    public class TradePresenter:BasePresenter
    {
        private ITradeView view;
        private TradeService service;
        public TradePresenter(ITradeView view)
        {
            this.view = view;
            service = new TradeService();
        }

        /// <summary>
        /// 初始化交易列表数量
        /// </summary>
        /// <param name="lstTradeDTO"></param>
        public void OnInitializeCount(List<TradeDTO> lstTradeDTO)
        {
            Dictionary<TradeDTO, int> list = service.GetCounts(lstTradeDTO);
            view.AfterInitializeCount(list);
        }
    }
}
