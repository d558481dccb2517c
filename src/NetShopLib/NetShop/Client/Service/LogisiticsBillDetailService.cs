using System.Collections.Generic;
using System.Data;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Service
{
    /// <summary>
    /// A courier bill (bill_logistics) and the goods it carries: the products of its order.
    /// </summary>
    public class LogisiticsBillDetailService : BaseService
    {
        public Entity GetSingleRowBillEntityById(int billId)
        {
            return new Entity("bill_logistics").FindByKey(billId);
        }

        /// <summary>
        /// The bill with its shop (table "bill") and its goods (table "goods").
        /// </summary>
        public DataSet GetBillDetail(int billId)
        {
            DataSet ds = new DataSet();
            DataTable bill = DbUtil.FindDtBySql("select b.*, s.name as shopName, s.sysId from bill_logistics b left join sys_shop s on s.id=b.shopId where b.id={0}", billId);
            bill.TableName = "bill";
            DataTable goods = GetGoodsByBillId(billId);
            goods.TableName = "goods";
            ds.Tables.Add(bill);
            ds.Tables.Add(goods);
            return ds;
        }

        /// <summary>
        /// The products of the bill's order.
        /// </summary>
        public DataTable GetGoodsByBillId(int billId)
        {
            return DbUtil.FindDtBySql("select p.* from bill_orderProduct p inner join bill_logistics b on b.bill_order_id=p.bill_order_id where b.id={0} order by p.id", billId);
        }

        /// <summary>
        /// The products of the user's order of that code on the platform.
        /// </summary>
        public DataTable GetGoodsByBillId(string orderCode, int sysId)
        {
            return DbUtil.FindDtBySql("select p.*, o.shopId from bill_orderProduct p inner join bill_order o on o.id=p.bill_order_id inner join sys_shop s on s.id=o.shopId"
                + " where o.orderCode={0} and s.sysId={1} and s.isDelete=0 and s.sszgUserName={2} order by p.id", orderCode, sysId, UserName);
        }

        /// <summary>
        /// The products of the order with the short title each has in its shop.
        /// </summary>
        public List<LoginsiticsBillProDTO> GetGoodsByBillCode(string orderCode, int sysId)
        {
            List<LoginsiticsBillProDTO> list = new List<LoginsiticsBillProDTO>();
            foreach (DataRow row in GetGoodsByBillId(orderCode, sysId).Rows)
            {
                string name = DataConvert.ToString(row["productName"]);
                list.Add(new LoginsiticsBillProDTO
                {
                    BillOrderId = DataConvert.ToInt(row["bill_order_id"]),
                    ProductName = name,
                    ShortTitle = DbUtil.GetStringBySql("select shortName from sys_itemShortName where shopId={0} and itemName={1} order by id desc", row["shopId"], name) ?? "",
                    InvoiceTitle = DataConvert.ToString(row["invoiceTitle"])
                });
            }
            return list;
        }
    }
}
