/*
 * Loads the shop list and the logistics company list for the logistics bill query view. It packs
 * both into one DataSet and hands it to AfterOnLoad with any exception, logging failures.
 */
using System;

using System.Data;

using NetShopClientIView;
using NetShopClientService;
using NetShopClientDTO;
using DataUtil;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 物流单查询表Presenter
    /// </summary>
    public class LogisiticsBillQueryPresenter : BasePresenter
    {
        private ILogisiticsBillQueryView view;
        private LogisiticsBillQueryService service;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="view"></param>
        public LogisiticsBillQueryPresenter(ILogisiticsBillQueryView view)
        {
            this.view = view;
            service = new LogisiticsBillQueryService();
        }

        /// <summary>
        /// 加载订单追踪窗体
        /// </summary>
        public void Onload()
        {
            DataSet ds = new DataSet();
            Exception ex = null;
            DataTable dtShop = new DataTable("dtShop");
            DataTable dtCompany = new DataTable("dtCpy");
            try
            {
                //获取网店信息
                dtShop = service.GetShopList();
                //获取物流信息
                dtCompany = service.GetLogisticsCompanyList();

                // Tables are added only after both fetches succeed, so a failed fetch leaves the
                // view an empty DataSet. The named tables created above are overwritten by the
                // service results, so the table names in the DataSet are whatever the service
                // returned.
                ds.Tables.Add(dtShop);
                ds.Tables.Add(dtCompany);
            }
            catch (Exception exc)
            {
                ex = exc;
                WriteLog(exc, "获取网店列表时出错");
            }
            view.AfterOnLoad(ds, ex);
        }
    }
}
