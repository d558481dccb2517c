/*
 * Writes fixed orders straight into bill_order and bill_orderProduct through Entity, reads an
 * order back by key and counts upload task rows for an operation code. AddOrder inserts the order
 * before its product lines because each line needs the order's new id.
 */
using System;
using DataUtil;

namespace NetShop.Tests
{
    /// <summary>
    /// Puts shops and orders of the signed-in user into the database.
    /// </summary>
    public abstract class OrderTestBase : TestBase
    {
        /// <summary>
        /// An order with two products, 30.00 × 2 and 20.00 × 1, postage 10.00.
        /// </summary>
        protected static int AddOrder(int shopId, string orderCode, int state)
        {
            Entity order = new Entity("bill_order");
            order["shopId"] = shopId;
            order["orderCode"] = orderCode;
            order["state"] = state;
            order["buyerNick"] = "buyer" + orderCode;
            order["tradeTime"] = new DateTime(2024, 5, 1, 10, 0, 0);
            // Payment 90 is the goods, 30 × 2 + 20 × 1 = 80, plus the 10 postage.
            order["payment"] = 90m;
            order["postFee"] = 10m;
            order["payAcountType"] = 0;
            order["shippingType"] = 3;
            order["receiverName"] = "张三";
            order["receiverDistrict"] = "浙江省 杭州市";
            order["receiverStreetAddress"] = "文一路1号";
            order["receiverMobile"] = "13800000000";
            int id = order.Insert();
            AddProduct(id, orderCode, "连衣裙", 30m, 2, state);
            AddProduct(id, orderCode, "腰带", 20m, 1, state);
            return id;
        }

        private static void AddProduct(int orderId, string orderCode, string name, decimal price, int nums, int state)
        {
            Entity p = new Entity("bill_orderProduct");
            p["bill_order_id"] = orderId;
            p["orderCode"] = orderCode;
            // The GUID is built from the name, so two lines with the same name in one order would
            // share it.
            p["productGUID"] = "g" + name.GetHashCode();
            p["productName"] = name;
            p["price"] = price;
            p["nums"] = nums;
            // The line total is price times quantity: 60 for the first line and 20 for the second.
            p["curTotalPrice"] = price * nums;
            p["productState"] = state;
            p.Insert();
        }

        protected static Entity Order(int id)
        {
            return new Entity("bill_order").FindByKey(id);
        }

        protected static int UploadTasks(string dataOperateCode)
        {
            // The code is passed as the {0} argument instead of being written into the SQL.
            return DbUtil.GetIntBySql("select count(*) from sys_uploadTaskDetail where contentType=2 and uploadState=1 and dataOperateCode={0}", dataOperateCode);
        }
    }
}
