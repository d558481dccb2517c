/*
 * Presenter that lists shops and orders for picking an order when a logistics bill is added. Both
 * public methods query through LogisiticsBillQueryService inside a try and log any exception with
 * WriteLog. Both then always call the view's After callback with a table and the exception, which
 * is null on success.
 */
using System;
using System.Data;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientService;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 说明:用来表选择订单添加物流单时的Presenter
    /// </summary>
    public class ChooseOrderBillPresenter : BasePresenter
    {
        /// <summary>
        /// 声明订单的服务
        /// </summary>
        OrderListService listService;

        /// <summary>
        /// 声明物流单查询的服务
        /// </summary>
        LogisiticsBillQueryService service;

        /// <summary>
        /// 声明接口对象
        /// </summary>
        IChooseOrderBillView view;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="view">接口对象</param>
        public ChooseOrderBillPresenter(IChooseOrderBillView view)
        {
            this.listService = new OrderListService();
            this.service = new LogisiticsBillQueryService();
            this.view=view;
        }


        /// <summary>
        /// 窗体加载
        /// </summary>
        public void Onload()
        {
            Exception ex = null;
            // Starts as an empty table, so on failure the view gets an empty table plus the
            // exception instead of null.
            DataTable listShop = new DataTable();
            try {
                listShop = this.service.GetShopList();
            } catch (Exception exs) {
                ex = exs;
                WriteLog(exs,"获取网店列表时出错");
            }
            this.view.AfterOnLoad(listShop,ex);
        }


        /// <summary>
        /// Queries orders matching the DTO, passing the extra where text to the service unchanged.
        /// On failure the view receives the empty table created below together with the caught
        /// exception.
        /// </summary>
        public void OnBindingGrid(OrderListDTO orderListDTO, string strWhere)
        {
            Exception ex = null;
            DataTable dt = new DataTable();
            try {
                dt = this.service.GetOrderByOrderListDTO(orderListDTO, strWhere);
                
                
            } catch (Exception exs) {
                ex = exs;
                WriteLog(exs,"获取订单列表时出错");
            }
            this.view.AfterBindingGrid(dt,ex);

        }

    }
}
