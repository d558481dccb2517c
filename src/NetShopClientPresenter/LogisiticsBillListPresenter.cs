/*
 * Drives a logistics-bill list view: loading the shop list and saved column settings, querying and
 * paging bills, deleting, refreshing one row and counting. Each method wraps its service call,
 * logs a caught exception and reports the result plus the exception to the matching view callback;
 * OnSaveGridColumns alone calls the service unwrapped. OnBindingGrid, OnChangePage and
 * OnAdvancedQuery all use GetLogisticsListByBillListDTO and differ only in which view method
 * receives the table.
 */
using System;
using System.Data;
using NetShopClientIView;
using NetShopClientDTO;
using NetShopClientService;
using DataUtil;

namespace NetShopClientPresenter
{
    public class LogisiticsBillListPresenter : BasePresenter
    {
        private ILogisiticsBillListView view;
        private LogisiticsBillListServices listService;
        private LogisiticsBillQueryService queryService;        
        /// <summary>
        /// These two are created only by the constructor that takes a view; the parameterless one
        /// leaves them null, so OnLoad and OnSaveGridColumns need the view constructor.
        /// </summary>
        private SetColunmSortService setColunmSortService;
        private OrderListService orderListService;

        public LogisiticsBillListPresenter()
        {
            this.listService = new LogisiticsBillListServices();
            this.queryService = new LogisiticsBillQueryService();            
        }
        public LogisiticsBillListPresenter(ILogisiticsBillListView view)
        {
            this.view = view;            
            this.listService = new LogisiticsBillListServices();
            this.queryService = new LogisiticsBillQueryService();            
            this.setColunmSortService = new SetColunmSortService();
            this.orderListService = new OrderListService();
        }

        /// <summary>
        /// Load报表页时的处理
        /// </summary>
        public void OnLoad(string controlName, string fileName)
        {
            Exception ex = null;
            // If GetShopList throws, the view gets this empty table with null sort and column
            // tables; a later failure keeps the shop list already loaded.
            DataTable shopListDt = new DataTable();
            DataTable sortDt = null;                        
            DataTable gridViewColumnDt = null;
            try
            {
                shopListDt = queryService.GetShopList();
                // Both settings lookups are keyed by the same controlName and fileName pair.
                sortDt = setColunmSortService.GetSelectSortColunms(controlName, fileName);
                gridViewColumnDt = orderListService.GetGridViewColumns(controlName, fileName);
            }
            catch (Exception e)
            {
                ex = e;
                this.WriteLog(ex, "获取网店列表时出错");
            }
            this.view.AfterOnLoad(shopListDt, sortDt, gridViewColumnDt, ex);
        }
        /// <summary>
        /// 做批量删除快递单动作
        /// </summary>     
        public void OnDeleteBills(string[] ids)
        {
            Exception ex = null;
            try
            {
                // The whole id array goes to one service call, so a failure is reported once for
                // the batch.
                this.listService.DeleteBills(ids);
            }
            catch (Exception e)
            {
                ex = e;
                this.WriteLog(ex, "删除快递单失败");
            }
            this.view.AfterDeleteBills(ex);
        }

        public void OnBindingGrid(LogisiticsBillListDTO billListDTO)
        {
            Exception ex = null;
            // On failure the view binds this empty table rather than null.
            DataTable dt = new DataTable();
            try
            {
                dt= listService.GetLogisticsListByBillListDTO(billListDTO);
                
            }
            catch (Exception e)
            {
                ex = e;
                this.WriteLog(ex, "获取快递单列表时出错");
            }
            this.view.AfterBindingGrid(dt, ex);
        }
        /// <summary>
        /// 处理刷新订单列表当前订单数据的动作
        /// </summary>
        public void OnRefresh(int id)
        {
            Exception ex = null;
            // Stays null when the lookup throws, so the view receives null together with the
            // exception.
            Entity ec = null;
            try
            {
                ec = listService.GetSpecificRowFromLogistics(id);
            }
            catch (Exception e)
            {
                ex = e;
                this.WriteLog(ex, "获取快递单指定项时出错");
            }
            this.view.AfterRefresh(ec, ex);
        }

        public void OnChangePage(LogisiticsBillListDTO billListDTO)
        {
            Exception ex = null;
            DataTable dt = new DataTable();
            try
            {
                dt = this.listService.GetLogisticsListByBillListDTO(billListDTO);
            }
            catch (Exception e)
            {
                ex = e;
                this.WriteLog(ex, "获取快递单列表时出错");
            }
            this.view.AfterChangePage(dt, ex);        
        }
        /// <summary>
        /// 做按条件查询候快递单列表动作
        /// </summary>            
        public void OnAdvancedQuery(LogisiticsBillListDTO billListDTO)
        {
            Exception ex = null;
            DataTable dt = new DataTable();
            try
            {
                dt = this.listService.GetLogisticsListByBillListDTO(billListDTO);
            }
            catch (Exception e)
            {
                ex = e;
                this.WriteLog(ex, "获取快递单列表时出错");
            }
            this.view.AfterBindingGrid(dt, ex);        
        }
        /// <summary>
        /// 做页数改变动作
        /// </summary>
        public void OnChangePageCount()
        {
            Exception ex = null;
            int count = 0;
            try
            {
                // The count takes no filter from the view here and stays 0 if the call throws.
                count = this.listService.GetCountByBillListDTO();
            }
            catch (Exception e)
            {
                ex = e;
                this.WriteLog(ex, "获取订单列表数目失败");
            }
            this.view.AfterChangePageCount(count, ex);                                
        }
        /// <summary>
        /// 处理保存快递单列表字段显示状态动作
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="visible"></param>
        public void OnSaveGridColumns(string columnName, bool visible)
        {
            // Errors from the service propagate to the caller instead of being logged.
            this.orderListService.SaveGridColumns(columnName, visible);            
        }
    }
}
