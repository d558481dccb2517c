using System.Collections.Generic;
using System.Data;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;

namespace NetShop.Client.View
{
    /// <summary>
    /// What the courier-bill print screens print and save of a bill.
    /// </summary>
    internal static class BillLabels
    {
        private static readonly string[] BillColumns = { "orderCode", "receiverName", "receiverDistrict", "receiverStreetAddress", "receiverZip", "receiverPhone", "receiverMobile" };

        /// <summary>
        /// The bill's label table: that of its order (goods text, district parts, the template's
        /// static texts), with the bill's receiver; a bill without an order has no goods text.
        /// </summary>
        public static DataTable Of(Entity bill, LogisticsTemplateDTO template, DeliveryAddressDTO sender)
        {
            Entity order = new Entity("bill_order").FindByKey(bill.GetInt("bill_order_id")) ?? new Entity("bill_order");
            order["id"] = bill.GetInt("bill_order_id");
            foreach (string c in BillColumns) order[c] = bill[c];
            return new DeliveryAndLogisticsPrintController().GetSplitLogisticsPrintDatatable(new List<Entity> { order }, template, sender);
        }

        /// <summary>
        /// The sender of the bill: its address, else its shop's default one; null when none.
        /// </summary>
        public static DeliveryAddressDTO Sender(Entity bill)
        {
            DeliveryAndLogisticsPrintController print = new DeliveryAndLogisticsPrintController();
            return print.GetDeliveryAddressDto(bill.GetInt("deliveryAddressId")) ?? print.GetDefaultDeliveryAddressDto(bill.GetInt("shopId"));
        }

        /// <summary>
        /// The bill's values, to save it changed.
        /// </summary>
        public static T Dto<T>(Entity bill) where T : LogisiticsBillDetailDTO, new()
        {
            return new T
            {
                Id = bill.GetInt("id"),
                ShopId = bill.GetInt("shopId"),
                OrderId = bill.GetInt("bill_order_id"),
                OrderCode = bill.GetString("orderCode"),
                ShipCompanyId = bill.GetInt("shipCompanyId"),
                LogisticsCompany = bill.GetString("logisticsCompany"),
                LogisticsNo = bill.GetString("logisticsNo"),
                ShipTemplateId = bill.GetInt("shipTemplateId"),
                DeliveryAddressId = bill.GetInt("deliveryAddressId"),
                ReceiverName = bill.GetString("receiverName"),
                ReceiverDistrict = bill.GetString("receiverDistrict"),
                ReceiverStreetAddress = bill.GetString("receiverStreetAddress"),
                ReceiverZip = bill.GetString("receiverZip"),
                ReceiverPhone = bill.GetString("receiverPhone"),
                ReceiverMobile = bill.GetString("receiverMobile"),
                Remark = bill.GetString("remark"),
                IsPrint = bill.GetInt("isPrint") == 1
            };
        }

        /// <summary>
        /// The print document of the label table through the template's layout (tables "template"
        /// and "items" of the print service); null when there is no such template.
        /// </summary>
        public static LabelPrintDocument Document(DataTable labels, DataSet layout)
        {
            if (layout == null || layout.Tables["template"].Rows.Count == 0) return null;
            DataRow t = layout.Tables["template"].Rows[0];
            return new LabelPrintDocument(labels, layout.Tables["items"], CommonUtil.DataConvert.ToInt(t["width"]), CommonUtil.DataConvert.ToInt(t["height"]));
        }
    }
}
