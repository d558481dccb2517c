/*
 * Serves the order list screen. On load it reads the shop list, the grid column settings and the
 * saved sort columns for a control and file. It runs order queries either directly or as BeginExc
 * jobs. Direct methods push results into the view, while the job override returns the queried
 * table in the result list, to be read from ExcResult. Other methods refresh given orders, look up
 * complaint numbers and detail URLs, and pass download tasks and column visibility to
 * OrderListService.
 */
using System;
using System.Collections.Generic;
using NetShopClientService;
using NetShopClientIView;
using NetShopEngine;
using NetShopClientDTO;
using System.Data;
using CommonUtil;
using DataUtil;


namespace NetShopClientPresenter
{
    /// <summary>
    /// 已订单列表Presenter
    /// </summary>
    public class OrderListPresenter : BasePresenter
    {
        private IOrderListView view;
        private OrderListService listservice;
        private SetColunmSortService setColunmSortService;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="view"></param>
        public OrderListPresenter(IOrderListView view)
        {
            this.view = view;
            listservice = new OrderListService();
            setColunmSortService = new SetColunmSortService();
        }
        /// <summary>
        /// 加载订单列表界面
        /// </summary>
        public void OnLoad(string controlName, string fileName)
        {
            DataTable dtShoplist = listservice.GetShopList();
            DataTable dtColunmlist = listservice.GetGridViewColumns(controlName, fileName);
            // Sort columns come from SetColunmSortService and the other two tables from
            // OrderListService; all three use the same controlName and fileName pair.
            DataTable sortColumn = setColunmSortService.GetSelectSortColunms(controlName, fileName);
            view.AfterOnLoad(dtShoplist, dtColunmlist, sortColumn);
        }
        /// <summary>
        /// 高级搜索查询
        /// </summary>
        public DataTable OnQuery(OrderListDTO orderlistdto)
        {
            // OnQuery, OnBindingGrid and OnChangePage all run the same GetOrderByOrderListDTO
            // query and return the result. OnAdvancedQuery runs it too but hands the table to the
            // view.
            DataTable dt = listservice.GetOrderByOrderListDTO(orderlistdto);
            return dt;
        }
        /// <summary>
        /// 高级搜索查询
        /// </summary>
        public void OnAdvancedQuery(OrderListDTO orderlistdto)
        {
            DataTable dt = listservice.GetOrderByOrderListDTO(orderlistdto);
            view.AfterBindingGrid(dt);
        }
        /// <summary>
        /// 刷新 高级搜索 修改统计总页数
        /// </summary>
        /// <param name="orderlistdto"></param>
        public void OnChangePageCount(OrderListDTO orderlistdto)
        {
            // Runs the count query on the same DTO the list queries take and forwards the integer
            // to the view.
            int pageCount = this.listservice.GetCountByOrderListDTO(orderlistdto);
            view.AfterChangePageCount(pageCount);
        }

        protected override void ExcFactInProgessBar(string excCode, object[] argArr, out IList<object> resultList, out Exception ex)
        {
            resultList = new List<object>();
            ex = null;
            // The job's progress text is set from ExcText before any query starts.
            CurOpereateInfo = ExcText;
            // excCode is compared exactly, so "GetBindingGrid" matches but "getbindinggrid" falls
            // through. An unmatched code leaves an empty list with no exception, which BeginExc
            // records as success.
            if (excCode == "GetBindingGrid")//绑定表格数据
            {
                // The DTO must be the first element of the argument array. A non-DTO element sends
                // null to the query. A null array throws here, which BeginExc records as a failed
                // job.
                OrderListDTO orderlistdto = argArr[0] as OrderListDTO;
                DataTable dt = OnBindingGrid(orderlistdto);
                resultList.Add(dt);
            }
            else if (excCode == "GetChangePage")//修改总页数
            {
                OrderListDTO orderlistdto = argArr[0] as OrderListDTO;
                DataTable dt = OnChangePage(orderlistdto);
                resultList.Add(dt);
            }
            else if (excCode == "QueryOrder")
            {
                OrderListDTO orderlistdto = argArr[0] as OrderListDTO;
                DataTable dt = OnQuery(orderlistdto);
                resultList.Add(dt);
            }
        }

        /// <summary>
        /// 绑定表格数据
        /// </summary>
        /// <param name="orderlistdto"></param>
        /// <returns></returns>
        public DataTable OnBindingGrid(OrderListDTO orderlistdto)
        {
            DataTable dt = listservice.GetOrderByOrderListDTO(orderlistdto);
            return dt;
        }
        /// <summary>
        /// 修改显示条数
        /// </summary>
        /// <param name="orderlistdto"></param>
        public DataTable OnChangePage(OrderListDTO orderlistdto)
        {
            DataTable dt = listservice.GetOrderByOrderListDTO(orderlistdto);
            return dt;
        }
        /// <summary>
        /// 订单详情页面
        /// </summary>
        /// <param name="row"></param>
        public void OnCheckOrderDetail(DataRow row)
        {
            // The whole row goes to the service to build the detail URL, and the shop id is read
            // from its shopid column here.
            string url = listservice.GetUrl(row);
            int shopId = DataConvert.ToInt(row["shopid"]);
            view.AfterCheckOrderDetail(url, shopId);
        }
        /// <summary>
        /// 保持按钮状态
        /// </summary>
        /// <param name="shopid"></param>
        public void OnChangeButtonState(object shopid)
        {
            int sysId = listservice.GetSysId(shopid);
            view.AfterChangeButtonState(sysId);
        }
        /// <summary>
        /// 当前页刷新
        /// </summary>
        /// <param name="ids"></param>
        public void OnRefresh(string ids)
        {
            DataTable dt = listservice.GetSpecialOrders(ids);
            view.AfterRefresh(dt);
        }
        /// <summary>
        /// 查看订单维权单是否存在
        /// </summary>
        /// <param name="orderCode"></param>
        public void OnClickAleadyComplaint(string orderCode)
        {
            string complaintNo = listservice.GetComplaintNoByOrderCode(orderCode);
            view.AfterClickAleadyComplaint(complaintNo);
        }
        /// <summary>
        /// 新下载资料
        /// </summary>
        /// <param name="IDownloadTaskDTO"></param>
        public void newDownload(IList<DownloadTaskDTO> IDownloadTaskDTO)
        {
           listservice.newDownload(IDownloadTaskDTO);
        }

        /// <summary>
        /// 保存表格呈现列
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="visible"></param>
        public void OnSaveGridColumns(string columnName, bool visible)
        {
            listservice.SaveGridColumns(columnName, visible);
        }
    }
}
