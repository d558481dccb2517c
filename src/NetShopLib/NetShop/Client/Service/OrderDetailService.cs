using System.Collections.Generic;
using DataUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Service
{
    /// <summary>
    /// Saves orders (bill_order) with their products (bill_orderProduct).
    /// </summary>
    public class OrderDetailService : BaseService
    {
        /// <summary>
        /// Saves the orders with their products inside the caller's helper. An order that the shop
        /// already has (same code) is replaced with its products, so saving the same list again
        /// adds nothing.
        /// </summary>
        public void AddNewOrder(IDbHelper dbHelper, List<OrderPropertyDTO> orderList)
        {
            foreach (OrderPropertyDTO order in orderList)
            {
                Entity row = new Entity("bill_order", dbHelper).GetFirstByWhere("shopId={0} and orderCode={1}", order.shopId, order.orderCode)
                    ?? new Entity("bill_order", dbHelper);
                foreach (System.Reflection.PropertyInfo p in typeof(OrderPropertyDTO).GetProperties())
                {
                    if (p.Name != "orderProducts")
                    {
                        row[p.Name] = p.GetValue(order, null);
                    }
                }
                int orderId;
                if (row["id"] == null)
                {
                    orderId = row.Insert();
                }
                else
                {
                    row.UpdateByKey();
                    orderId = row.GetInt("id");
                    new Entity("bill_orderProduct", dbHelper).DeleteByWhere("bill_order_id={0}", orderId);
                }
                foreach (OrderProductPropertyDTO product in order.orderProducts ?? new List<OrderProductPropertyDTO>())
                {
                    Entity line = new Entity("bill_orderProduct", dbHelper);
                    foreach (System.Reflection.PropertyInfo p in typeof(OrderProductPropertyDTO).GetProperties())
                    {
                        line[p.Name] = p.GetValue(product, null);
                    }
                    line["bill_order_id"] = orderId;
                    line.Insert();
                }
            }
        }
    }
}
