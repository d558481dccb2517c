using System;
using System.Collections.Generic;
using System.Data;
using DataUtil;
using NetShop.Client.DTO;
using NetShopEngine;

namespace NetShop.Client.Service
{
    /// <summary>
    /// One order in detail: the order, its products and its refunds; the seller's message, the
    /// products' short titles and the invoice title; new orders saved with their products.
    /// </summary>
    public class OrderDetailService : BaseService
    {
        /// <summary>
        /// The tables "order" (logisticsType: the order's shippingType), "order_product" (with the
        /// short name of each product in its shop) and "order_refundment".
        /// </summary>
        public DataSet GetOrderDetail(string orderId)
        {
            int id = CommonUtil.DataConvert.ToInt(orderId);
            DataSet ds = new DataSet();
            Add(ds, "order", DbUtil.FindDtBySql("select o.*, o.shippingType as logisticsType, s.name as shopName from bill_order o left join sys_shop s on s.id=o.shopId where o.id={0}", id));
            Add(ds, "order_product", DbUtil.FindDtBySql("select p.*, n.shortName from bill_orderProduct p inner join bill_order o on o.id=p.bill_order_id"
                + " left join sys_itemShortName n on n.shopId=o.shopId and n.itemName=p.productName where p.bill_order_id={0} order by p.id", id));
            Add(ds, "order_refundment", DbUtil.FindDtBySql("select * from bill_refundment where bill_order_id={0} order by id", id));
            return ds;
        }

        private static void Add(DataSet ds, string name, DataTable dt)
        {
            dt.TableName = name;
            ds.Tables.Add(dt);
        }

        /// <summary>
        /// The product's page at the shop's platform.
        /// </summary>
        public string Geturl(int shopId, string productGUID)
        {
            int sysId = DbUtil.GetIntBySql("select sysId from sys_shop where id={0}", shopId);
            return PlatformApi.SiteUrl(SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(sysId))) + "store/items/" + Uri.EscapeDataString(productGUID ?? "");
        }

        /// <summary>
        /// Saves the seller's message on the order.
        /// </summary>
        public void SaveMessage(OrderSaveMessageDTO dto)
        {
            DbUtil.ExecuteSql("update bill_order set sellerMessage={0} where id={1}", dto.SellerMessage, dto.OrderId);
        }

        /// <summary>
        /// Sets the short title of the product in the shop, adding it when the product has none.
        /// </summary>
        public void SaveShortTitle(LoginsiticsBillProDTO billProDTO, int shopid)
        {
            Entity e = new Entity("sys_itemShortName").GetFirstByWhere("shopId={0} and itemName={1}", shopid, billProDTO.ProductName) ?? new Entity("sys_itemShortName");
            e["shopId"] = shopid;
            e["itemName"] = billProDTO.ProductName;
            e["shortName"] = billProDTO.ShortTitle;
            if (e["id"] == null) e.Insert();
            else e.UpdateByKey();
        }

        /// <summary>
        /// Adds a short title.
        /// </summary>
        public void SaveShortTitle(OrderItemShortNameDTO DTO)
        {
            Entity e = new Entity("sys_itemShortName");
            e["shopId"] = DTO.ShopId;
            e["itemName"] = DTO.ItemName;
            e["shortName"] = DTO.ShortName;
            DTO.Id = e.Insert();
        }

        /// <summary>
        /// Sets the invoice title on every product of the order.
        /// </summary>
        public void saveInvoiceTitle(LoginsiticsBillProDTO billProDTO)
        {
            DbUtil.ExecuteSql("update bill_orderProduct set invoiceTitle={0} where bill_order_id={1}", billProDTO.InvoiceTitle, billProDTO.BillOrderId);
        }

        /// <summary>
        /// The id of the district of that name.
        /// </summary>
        public int GetIdByValue(string val)
        {
            return DbUtil.GetIntBySql("select id from sys_sysDistrict where district={0}", val);
        }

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
