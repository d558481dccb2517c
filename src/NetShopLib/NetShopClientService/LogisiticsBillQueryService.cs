using System.Data;

namespace NetShopClientService
{
    /// <summary>
    /// Finds orders to add a courier bill for, and the lists a courier-bill query chooses from.
    /// </summary>
    public class LogisiticsBillQueryService : OrderListService
    {
        /// <summary>
        /// The orders of the query that also meet the condition (over the orders as o, for
        /// example "o.isPrint=0").
        /// </summary>
        public DataTable GetOrderByOrderListDTO(NetShopClientDTO.OrderListDTO orderListDTO, string strWhere)
        {
            return FindOrders(orderListDTO, false, strWhere);
        }

        /// <summary>
        /// The courier companies (id, name).
        /// </summary>
        public DataTable GetLogisticsCompanyList()
        {
            return new NetShop.Client.Service.AddLgstTmpService().GetlogisticsCompany();
        }
    }
}
