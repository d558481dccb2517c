/*
 * Checks how DeliveryAndLogisticsPrintController turns order entities into courier label and
 * delivery note DataTables, and how it resolves the print settings and sender addresses. xUnit
 * runs the constructor once per test, so every test starts with one shop, a province–city–county
 * chain and orders T1 and T2 for the same receiver, placed in that county. Template() picks ship
 * company 1's template and gives one of its items a remark, and AddAddress() saves a sender
 * address for the shop. Combined tables are given orders grouped by receiver, and split tables are
 * given a plain list with one label or note per order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using Xunit;

namespace NetShop.Tests
{
    public class LogisticsPrintTests : OrderTestBase
    {
        private readonly DeliveryAndLogisticsPrintController controller = new DeliveryAndLogisticsPrintController();
        private readonly int shopId;
        /// <summary>
        /// Loaded after the district update, so both entities carry the county id.
        /// </summary>
        private readonly List<Entity> orders;

        /// <summary>
        /// Two orders of the same receiver in 杭州市西湖区 (浙江省), and the shop's delivery address.
        /// </summary>
        public LogisticsPrintTests()
        {
            shopId = AddShop(1);
            // Each district names its parent by id and by text; the province's parent id is 0.
            int province = District(0, "", "浙江省");
            int city = District(province, "浙江省", "杭州市");
            int county = District(city, "杭州市", "西湖区");
            int a = AddOrder(shopId, "T1", 1);
            int b = AddOrder(shopId, "T2", 1);
            // No where clause: it updates every order, which at this point is only T1 and T2.
            DbUtil.ExecuteSql("update bill_order set receiverDistrictId={0}", county);
            orders = new List<Entity> { Order(a), Order(b) };
        }

        private static int District(int parentId, string parent, string name)
        {
            return Insert("sys_sysDistrict", "sysId", 1, "parentId", parentId, "parent", parent, "district", name);
        }

        private int AddAddress()
        {
            new AddAddressController().Save(new DeliveryAddressDTO { ShopId = shopId, AddressType = DeliveryAddressDTO.Delivery, Contact = "王五", Province = "浙江省", City = "宁波市", StreetAddress = "中山路8号", Mobile = "13900000000" });
            // Takes the highest id as the row just saved.
            return DbUtil.GetIntBySql("select max(id) from sys_deliveryAddress");
        }

        private LogisticsTemplateDTO Template()
        {
            LogisticsTemplateDTO template = controller.GetShowLogisticsTemplate().First(t => t.ShipCompanyId == 1);
            // The remark of item 直接打印1 is what the label shows as staticInfo1.
            DbUtil.ExecuteSql("update sys_shipTemplateItem set remark='小心轻放' where shipTemplateId={0} and name='直接打印1'", template.LogisticsId);
            return template;
        }

        [Fact]
        public void LabelTable_CombinedGivesOneLabelForBothOrders_SplitOneEach_WithReceiverDistrictAndGoods()
        {
            LogisticsTemplateDTO template = Template();
            DeliveryAddressDTO sender = controller.GetDefaultDeliveryAddressDto(shopId);
            // No address has been saved yet, so the shop has no default and the sender fields
            // below come out empty.
            Assert.Null(sender);

            // One dictionary entry keyed by receiver gives one label. It joins the bill numbers as
            // "T1,T2" and lists each order's goods, totalling 6 pieces, 3 per order as the split
            // label shows.
            DataTable combined = controller.GetCombimeLogisticsPrintDatatable(new Dictionary<string, List<Entity>> { { "张三", orders } }, template, sender);
            DataTable split = controller.GetSplitLogisticsPrintDatatable(orders, template, sender);

            DataRow label = combined.Rows.Cast<DataRow>().Single();
            Assert.Equal("张三", label["receiverName"]);
            Assert.Equal("浙江省 杭州市文一路1号", label["receiverAddress"]);
            Assert.Equal("浙江省", label["receiverProvince"]);
            Assert.Equal("杭州市", label["receiverCity"]);
            // receiverCityCounty concatenates city and county without a space, while
            // receiverAddress puts a space after the province.
            Assert.Equal("杭州市西湖区", label["receiverCityCounty"]);
            Assert.Equal("T1,T2", label["billNo"]);
            string n = Environment.NewLine;
            Assert.Equal("连衣裙" + n + "腰带" + n + "连衣裙" + n + "腰带" + n + "总计：6件", label["itemInfo"]);
            Assert.Equal("小心轻放", label["staticInfo1"]);
            Assert.Equal("", label["senderName"]);
            Assert.Equal("", label["startCity"]);
            Assert.Equal(new[] { "T1", "T2" }, split.Rows.Cast<DataRow>().Select(r => r["billNo"]));
            Assert.Equal("连衣裙" + n + "腰带" + n + "总计：3件", split.Rows[1]["itemInfo"]);
        }

        [Fact]
        public void LabelTable_ShowsTheSenderAndOnlyTheGoodsPartsTheTemplatePrints()
        {
            LogisticsTemplateDTO template = Template();
            // Product names and counts are switched off and short titles on. The only line is
            // 连衣裙's short title 裙 with quantity 2, then an empty title for 腰带 with 1, and no total
            // line.
            DbUtil.ExecuteSql("update sys_shipTemplate set proNameIsShow=0, proShortNameIsShow=1, proNumsIsShow=0 where id={0}", template.LogisticsId);
            new OrderDetailController().SaveShortTitle(new LoginsiticsBillProDTO { ProductName = "连衣裙", ShortTitle = "裙" }, shopId);
            DeliveryAddressDTO sender = controller.GetDeliveryAddressDto(AddAddress());

            DataRow label = controller.GetSplitLogisticsPrintDatatable(orders.Take(1).ToList(), template, sender).Rows[0];

            string n = Environment.NewLine;
            Assert.Equal("裙(2件)" + n + "(1件)" + n, label["itemInfo"]);
            Assert.Equal("王五", label["senderName"]);
            // senderAddress concatenates province, city and street without spaces; startCity is
            // the sender's city.
            Assert.Equal("浙江省宁波市中山路8号", label["senderAddress"]);
            Assert.Equal("宁波市", label["startCity"]);
            Assert.Equal("王五", label["senderSingner"]);
        }

        [Fact]
        public void PrintedLabels_MarkTheirOrdersCourierBillPrinted_AsTheOrderPrintScreenDoes()
        {
            int other = AddOrder(shopId, "T3", 1);

            // Ids are passed as one comma-joined string; only the listed orders are flagged, so T3
            // stays 0.
            new OrderListController().ModifyIsDeliveryPrint(string.Join(",", orders.Select(o => o.GetInt("id"))));

            Assert.Equal(new[] { 1, 1, 0 }, orders.Select(o => o.GetInt("id")).Concat(new[] { other }).Select(id => Order(id).GetInt("isDeliveryPrint")));
        }

        [Fact]
        public void DeliveryNoteTable_HasARowPerProduct_AndTheGroupsTotals_CombinedUnderOneNumber()
        {
            DeliveryAddressDTO sender = controller.GetDeliveryAddressDto(AddAddress());
            Entity shop = controller.GetShopEntityByShopId(shopId);

            DataTable combined = controller.GetCombineDeliveryPrintDatatable(new Dictionary<string, List<Entity>> { { "张三", orders } }, shop, sender);
            DataTable split = controller.GetSplitDeliveryPrintDatatable(orders.Select(o => Order(o.GetInt("id"))).ToList(), shop, sender);

            // Row numbers restart for each order inside the combined note, giving 1,2,1,2, and all
            // rows share one saleCheckCode of the form FH, eight digits, then 0001.
            Assert.Equal(new[] { "1", "2", "1", "2" }, combined.Rows.Cast<DataRow>().Select(r => r["rowNumber"].ToString()));
            Assert.Single(combined.Rows.Cast<DataRow>().Select(r => r["saleCheckCode"]).Distinct());
            DataRow row = combined.Rows[0];
            Assert.Matches("^FH\\d{8}0001$", (string)row["saleCheckCode"]);
            Assert.Equal("T1,T2", row["ordernos"]);
            Assert.Equal("连衣裙", row["itemName"]);
            // The group's totalAmount is 180 for two orders, while a single order's is 90.
            Assert.Equal(180m, DataConvert.ToDecimal(row["totalAmount"]));
            Assert.Equal(160m, DataConvert.ToDecimal(row["totalFee"]));
            Assert.Equal("王五", row["saleName"]);
            Assert.Equal("店seller1", row["shopName"]);
            Assert.Equal("淘宝/天猫平台", row["sysName"]);
            Assert.Equal("快递", row["shippingType"]);
            Assert.Equal("支付宝", row["payAcountType"]);
            Assert.Equal("1", row["copy"].ToString());
            Assert.Equal("第①联", row["memoBox"]);
            // Split notes give each order its own code.
            Assert.Equal(2, split.Rows.Cast<DataRow>().Select(r => r["saleCheckCode"]).Distinct().Count());
            Assert.Equal(90m, DataConvert.ToDecimal(split.Rows[0]["totalAmount"]));
        }

        [Fact]
        public void DeliveryNoteCopies_FollowThePrintSettings_AtMostFour_WithTheirTitles()
        {
            DeleverBillPrintController settings = new DeleverBillPrintController();
            LogisiticsBillPrintSettingDTO dto = null;
            Exception ex = null;
            settings.OnGetSettings(ref dto, ref ex);
            // The default is one copy. With two copies, each of the order's two products appears
            // once per copy (copy 1,1,2,2), and copy 2's memoBox is CopyTitle2.
            Assert.Equal(1, dto.PrintCopies);
            dto.PrintCopies = 2;
            dto.CopyTitle2 = "存根";
            settings.OnWriteSettings(dto);
            Entity shop = controller.GetShopEntityByShopId(shopId);

            DataTable two = controller.GetSplitDeliveryPrintDatatable(orders.Take(1).ToList(), shop, null);
            Assert.Equal(new[] { "1", "1", "2", "2" }, two.Rows.Cast<DataRow>().Select(r => r["copy"].ToString()));
            Assert.Equal("存根", two.Rows[3]["memoBox"]);
            // With no sender, saleName is empty.
            Assert.Equal("", two.Rows[0]["saleName"]);

            dto.PrintCopies = 9;
            settings.OnWriteSettings(dto);
            // Nine copies give 8 rows, i.e. two products times at most four copies.
            Assert.Equal(8, controller.GetSplitDeliveryPrintDatatable(orders.Take(1).ToList(), shop, null).Rows.Count);
        }

        [Fact]
        public void DeliveryNoteOfAPellevoUser_TakesWarehouseStockAndWaitingQuantity_BySellerCode()
        {
            // Only 连衣裙 gets the seller code, so only its row matches the stock row.
            DbUtil.ExecuteSql("update bill_orderProduct set skuOuterCode='SKU1' where productName='连衣裙'");
            Insert("pellevo_bkInfo", "sszgUserName", "tester", "skuCode", "SKU1", "bmCode", "BM9", "warehouseName", "一号仓", "warehouseNums", 12, "waitSendNums", 3);

            DataTable dt = controller.GetSplitDeliveryPrintDatatable(orders.Take(1).ToList(), controller.GetShopEntityByShopId(shopId), null);

            // bmCodeAndNums joins bmCode with warehouseNums in brackets; publish holds the
            // warehouse name, pricing the stock count, and the unmatched product gets "".
            Assert.Equal("BM9(12)", dt.Rows[0]["bmCodeAndNums"]);
            Assert.Equal("3", dt.Rows[0]["waitForNums"].ToString());
            Assert.Equal("一号仓", dt.Rows[0]["publish"]);
            Assert.Equal("12", dt.Rows[0]["pricing"].ToString());
            Assert.Equal("", dt.Rows[1]["bmCodeAndNums"]);
        }

        [Fact]
        public void SenderAddress_IsTheBillsOne_ElseTheShopsDefault_AndNoneWhenTheShopHasNone()
        {
            DeleverBillPrintController print = new DeleverBillPrintController();
            DataTable dt = null;
            Exception ex = null;
            // Bill address "0" with a shop that has no address yields an empty table.
            print.OnGetDeliveryAddress("0", shopId.ToString(), ref dt, ref ex);
            Assert.Equal(0, dt.Rows.Count);

            int first = AddAddress();
            int second = AddAddress();
            // The second address becomes the shop's default, so "0" now resolves to it, while an
            // explicit id returns that address instead.
            new ShopController().UpdateDeliveryAddress(second.ToString(), true);
            print.OnGetDeliveryAddress("0", shopId.ToString(), ref dt, ref ex);
            Assert.Equal(second, dt.Rows[0]["id"]);
            print.OnGetDeliveryAddress(first.ToString(), shopId.ToString(), ref dt, ref ex);
            Assert.Equal(first, dt.Rows[0]["id"]);
            Assert.Equal(second, controller.GetDefaultDeliveryAddressDto(shopId).Id);
        }
    }
}
