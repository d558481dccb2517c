/*
 * Presenter for the logistics-bill detail view. OnLoad supplies shop and logistics-company lists,
 * BindDetail loads one bill's data, and EditLogisticsBill saves changes. Reads go through the
 * query and detail services, and the save goes through LogisticsBillAddService. Each method wraps
 * its service call in a try, logs failures with WriteLog and always finishes with a view callback
 * carrying the exception, which is null on success.
 */
using System;
using NetShopClientIView;
using NetShopClientService;
using System.Data;
using NetShopClientDTO;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 说明:用来表示物流单详细信息的Presenter
    /// </summary>
    public class LogisiticsBillDetailPresenter : BasePresenter
    {
        /// <summary>
        /// 声明接口
        /// </summary>
        ILogisiticsBillDetailView view;

        /// <summary>
        /// 声明物流单详细信息的服务
        /// </summary>
        LogisiticsBillDetailService detailService;

        /// <summary>
        /// 声明添加物流单的服务
        /// </summary>
        LogisticsBillAddService billAddService;

        /// <summary>
        /// 声明物流单的查询服务
        /// </summary>
        LogisiticsBillQueryService queryService;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="view">接口</param>
        public LogisiticsBillDetailPresenter(ILogisiticsBillDetailView view)
        {
            this.view = view;
            this.detailService = new LogisiticsBillDetailService();
            this.billAddService = new LogisticsBillAddService();
            this.queryService = new LogisiticsBillQueryService();
        }

        /// <summary>
        /// 加载下拉列表
        /// </summary>
        public void OnLoad()
        {
            Exception ex = null;
            DataSet ds = new DataSet();
            DataTable dt = new DataTable("shopLst");
            DataTable dt2 = new DataTable("LgCpmyList");
            try
            {
                // The named tables created above are replaced by the service's tables, so ds holds
                // whatever tables the service returns.
                dt = this.queryService.GetShopList();
                dt2 = this.queryService.GetLogisticsCompanyList();
                // Tables are added only after both queries succeed, so if either query throws the
                // view gets a DataSet with no tables.
                ds.Tables.Add(dt);
                ds.Tables.Add(dt2);
            }
            catch (Exception exs) {
                ex = exs;
                WriteLog(exs,"获取网店列表时出错");
            }
            this.view.AfterOnLoad(ds, ex);
        }


        /// <summary>
        /// 绑定详细信息
        /// </summary>
        /// <param name="billId">物流单Id</param>
        public void BindDetail(int billId, string orderCode) {
            Exception ex = null;
            // The detail is loaded by billId. The DataSet starts empty, so the view gets an empty
            // set rather than null when the lookup throws.
            DataSet ds = new DataSet();
            try {
                ds = this.detailService.GetBillDetail(billId);
            }
            catch (Exception exs)
            {
                ex = exs;
                WriteLog(exs, "绑定快递单详细信息时出错");
            }
            this.view.BindDetail(billId, ds, ex);
        }

        
        /// <summary>
        /// 编辑后更新
        /// </summary>
        /// <param name="detailDTO">实体类</param>
        public void EditLogisticsBill(LogisiticsBillDetailDTO detailDTO) {
            Exception ex = null;
            DataSet ds = new DataSet();
            try {
                // If the edit completes without throwing, ex stays null and AfterEditLogisticsBill
                // receives null.
                this.billAddService.EditLogisticsBill(detailDTO);
            } catch (Exception exs) {
                ex = exs;
                WriteLog(ex,"绑定快递单详细信息时出错");
            }
            this.view.AfterEditLogisticsBill(ex);
        }
    }
}
