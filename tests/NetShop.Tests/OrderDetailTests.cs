/*
 * Checks the order detail controllers, the item short-name controller and the batch remark editor
 * against the database. Each test builds shops and orders with the OrderTestBase helpers, calls a
 * controller, then reads rows back through Order, DbUtil or another controller. BindDetail is
 * checked for the state, logistics, payment and refund names it adds and for the product image it
 * reads from disk.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using Xunit;

namespace NetShop.Tests
{
    public class OrderDetailTests : OrderTestBase
    {
        [Fact]
        public void BindDetail_GivesTheOrderProductsAndRefundsWithTheirNames()
        {
            int a = AddOrder(AddShop(1), "T1", 1);
            // The image is written under the application's base directory with a unique name, and
            // the finally block removes it even if BindDetail throws.
            string photo = "detail-test-" + Guid.NewGuid().ToString("N") + ".jpg";
            File.WriteAllBytes(AppDomain.CurrentDomain.BaseDirectory + photo, new byte[] { 1, 2, 3 });
            // The photo column holds file names joined by '|'. Only the first name is expected to
            // be loaded, as bytes, into firstImg, while the product with no photo gets DBNull.
            DbUtil.ExecuteSql("update bill_orderProduct set photo={0} where bill_order_id={1} and productName='腰带'", photo + "|other.jpg", a);
            Insert("bill_refundment", "bill_order_id", a, "orderCode", "T1", "refundState", 1);
            DataSet ds;

            try { new OrderDetailController().BindDetail(a.ToString(), out ds); }
            finally { File.Delete(AppDomain.CurrentDomain.BaseDirectory + photo); }

            DataRow order = ds.Tables["order"].Rows[0];
            Assert.Equal(new object[] { "等待卖家发货", "快递", "支付宝" }, new[] { order["orderStateName"], order["logisticsTypeName"], order["PayAcountTypeName"] });
            DataRow[] products = ds.Tables["order_product"].Rows.Cast<DataRow>().ToArray();
            Assert.Equal("等待卖家发货", products[0]["statename"]);
            Assert.Equal(DBNull.Value, products[0]["firstImg"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, products[1]["firstImg"]);
            DataRow r = ds.Tables["order_refundment"].Rows[0];
            // Refund state 1 is expected to come back with its state name and the action label 处理.
            Assert.Equal(new object[] { "卖家已同意退款，等待买家退货", "处理" }, new[] { r["refundStateName"], r["constStr"] });
        }

        [Fact]
        public void Detail_SavesTheSellersMessage_AShortTitle_AndTheInvoiceTitle()
        {
            int shopId = AddShop(1);
            int a = AddOrder(shopId, "T1", 1);
            OrderDetailController controller = new OrderDetailController();

            controller.SaveMessage(new OrderSaveMessageDTO { OrderId = a, SellerMessage = "已备货" });
            controller.SaveShortTitle(new LoginsiticsBillProDTO { ProductName = "连衣裙", ShortTitle = "裙" }, shopId);
            // A second short title for the same product name replaces the first, so only 长裙 is
            // found, and the order's other product has none.
            controller.SaveShortTitle(new LoginsiticsBillProDTO { ProductName = "连衣裙", ShortTitle = "长裙" }, shopId);
            controller.saveInvoiceTitle(new LoginsiticsBillProDTO { BillOrderId = a, InvoiceTitle = "某公司" });

            Assert.Equal("已备货", Order(a).GetString("sellerMessage"));
            DataTable products = new OrderListController().GetBillOrderPros("T1");
            Assert.Equal(new object[] { "长裙", DBNull.Value }, products.Rows.Cast<DataRow>().Select(p => p["shortName"]));
            // The invoice title is saved per order and shows on each of its products.
            Assert.All(products.Rows.Cast<DataRow>(), p => Assert.Equal("某公司", p["invoiceTitle"]));
            // An empty value looks up to id 0.
            Assert.Equal(0, controller.GetIdByVal(""));
        }

        [Fact]
        public void ItemShortNames_SaveFindChangeDelete()
        {
            int shopId = AddShop(1);
            OrderItemShortNameController controller = new OrderItemShortNameController();
            OrderItemShortNameDTO dto = new OrderItemShortNameDTO { ShopId = shopId, ItemName = "纯棉连衣裙", ShortName = "裙" };
            controller.SaveOrUpdateItemShortName(dto);
            controller.SaveOrUpdateItemShortName(new OrderItemShortNameDTO { ShopId = shopId, ItemName = "真皮腰带", ShortName = "带" });

            dto.ShortName = "棉裙";
            // The same dto is saved again, so this updates its existing row. The search below must
            // therefore find one row, and dto.Id then identifies that row for deletion.
            controller.SaveOrUpdateItemShortName(dto);

            DataTable found = (DataTable)Run(controller, "GetBindingGrid", "", "连衣", shopId).ResultList[0];
            Assert.Equal("棉裙", found.Rows.Cast<DataRow>().Single()["shortName"]);
            Assert.True(controller.DelItemShortName(dto.Id));
            // After the delete, the unfiltered list keeps only the other item's short name.
            Assert.Equal("带", controller.GetItemShortNameList("", "", 0).Rows.Cast<DataRow>().Single()["shortName"]);
        }

        [Fact]
        public void BatchBillEdit_SavesTheEditedRemarkOfEachOrder()
        {
            int shopId = AddShop(1);
            int a = AddOrder(shopId, "T1", 1), b = AddOrder(shopId, "T2", 1);
            BatchBillEditController controller = new BatchBillEditController();
            IList<EntityCustom> info = controller.GetBatchEditInfo(new List<int> { a, b }, BatchBillEditTypeEnum.Remark);
            // Each loaded order gets a remark built from its code, for example 改:T2 for T2.
            foreach (EntityCustom e in info) e["orderRemark"] = "改:" + e.GetString("orderCode");

            NetShop.Common.ExcResult r = Run(controller, "Remark", info);

            Assert.True(r.ExcSuc);
            // ResultList[0] holds the two edited entities and ResultList[1] an empty id list.
            // CurProgress ends at the number of orders handled.
            Assert.Equal(2, ((IList<EntityCustom>)r.ResultList[0]).Count);
            Assert.Empty((List<int>)r.ResultList[1]);
            Assert.Equal("改:T2", Order(b).GetString("orderRemark"));
            Assert.Equal(2, controller.CurProgress);
        }
    }
}
