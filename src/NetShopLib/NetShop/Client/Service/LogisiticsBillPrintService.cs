using System.Data;
using CommonUtil;
using DataUtil;
using NetShop.Client.DTO;

namespace NetShop.Client.Service
{
    /// <summary>
    /// What printing a courier bill needs: the template's layout and goods text settings, the sender
    /// address, the print settings of the user, and saving the bill.
    /// </summary>
    public class LogisiticsBillPrintService : BaseService
    {
        private const string Section = "Logistics";

        /// <summary>
        /// The print settings of the user; by default one copy, titled 第①联 to 第④联.
        /// </summary>
        public LogisiticsBillPrintSettingDTO ReadPrintCnt()
        {
            return new LogisiticsBillPrintSettingDTO
            {
                PrintCopies = DataConvert.ToInt(GetUserConfig("AppConfig", Section, "PrintCopies", "1")),
                CopyTitle1 = GetUserConfig("AppConfig", Section, "CopyTitle1", "第①联"),
                CopyTitle2 = GetUserConfig("AppConfig", Section, "CopyTitle2", "第②联"),
                CopyTitle3 = GetUserConfig("AppConfig", Section, "CopyTitle3", "第③联"),
                CopyTitle4 = GetUserConfig("AppConfig", Section, "CopyTitle4", "第④联"),
                Memo = GetUserConfig("AppConfig", Section, "Memo", "")
            };
        }

        public void WritePrintCnt(LogisiticsBillPrintSettingDTO dto)
        {
            SetUserConfig("AppConfig", Section, "PrintCopies", dto.PrintCopies.ToString());
            SetUserConfig("AppConfig", Section, "CopyTitle1", dto.CopyTitle1);
            SetUserConfig("AppConfig", Section, "CopyTitle2", dto.CopyTitle2);
            SetUserConfig("AppConfig", Section, "CopyTitle3", dto.CopyTitle3);
            SetUserConfig("AppConfig", Section, "CopyTitle4", dto.CopyTitle4);
            SetUserConfig("AppConfig", Section, "Memo", dto.Memo);
        }

        /// <summary>
        /// The sender address of that id; when there is none, the shop's default delivery address
        /// (no row when the shop has none either).
        /// </summary>
        public DataTable GetDeliveryAddress(string deliveryAddressId, string shopId)
        {
            DataTable dt = DbUtil.FindDtBySql("select * from sys_deliveryAddress where id={0}", DataConvert.ToInt(deliveryAddressId));
            if (dt.Rows.Count > 0) return dt;
            return DbUtil.FindDtBySql("select * from sys_deliveryAddress where shopId={0} and addressType={1} order by isDefault desc, id limit 1",
                DataConvert.ToInt(shopId), DeliveryAddressDTO.Delivery);
        }

        /// <summary>
        /// Saves the bill's values.
        /// </summary>
        public void EditLogisticsBill(LogisiticsBillDetailDTO dto)
        {
            Entity e = BillOf(dto);
            e["id"] = dto.Id;
            e.UpdateByKey();
        }

        /// <summary>
        /// A bill_logistics row holding the bill's values (without its id).
        /// </summary>
        internal static Entity BillOf(LogisiticsBillDetailDTO dto)
        {
            Entity e = new Entity("bill_logistics");
            e["shopId"] = dto.ShopId;
            e["bill_order_id"] = dto.OrderId;
            e["orderCode"] = dto.OrderCode;
            e["shipCompanyId"] = dto.ShipCompanyId;
            e["logisticsCompany"] = dto.LogisticsCompany;
            e["logisticsNo"] = dto.LogisticsNo;
            e["shipTemplateId"] = dto.ShipTemplateId;
            e["deliveryAddressId"] = dto.DeliveryAddressId;
            e["receiverName"] = dto.ReceiverName;
            e["receiverDistrict"] = dto.ReceiverDistrict;
            e["receiverStreetAddress"] = dto.ReceiverStreetAddress;
            e["receiverZip"] = dto.ReceiverZip;
            e["receiverPhone"] = dto.ReceiverPhone;
            e["receiverMobile"] = dto.ReceiverMobile;
            e["remark"] = dto.Remark;
            e["isPrint"] = dto.IsPrint ? 1 : 0;
            return e;
        }

        /// <summary>
        /// The user's template of that name (a system one when he has none of it): table "template"
        /// with its row and table "items" with its printed fields.
        /// </summary>
        public DataSet GetLogisticsTemplate(string shipCompanyTempleteName)
        {
            DataTable template = DbUtil.FindDtBySql("select * from sys_shipTemplate where name={0} and ((isBase=0 and sszgUserName={1}) or isBase=1) order by isBase, id limit 1",
                shipCompanyTempleteName, UserName);
            template.TableName = "template";
            int id = template.Rows.Count > 0 ? DataConvert.ToInt(template.Rows[0]["id"]) : 0;
            DataTable items = new LogisticsTemplateService().GetItems(id);
            items.TableName = "items";
            DataSet ds = new DataSet();
            ds.Tables.Add(template);
            ds.Tables.Add(items);
            return ds;
        }

        /// <summary>
        /// Which parts of each product the template prints (none when there is no such template).
        /// </summary>
        public LoginsiticsLabelShowDTO LableGetShow(int shipTemplateId)
        {
            Entity e = new Entity("sys_shipTemplate").FindByKey(shipTemplateId);
            return e == null ? new LoginsiticsLabelShowDTO() : LogisticsTemplateService.LabelShowOf(e);
        }

        public int GetShipCompanyIdByOrderId(int orderId)
        {
            return DbUtil.GetIntBySql("select shipCompanyId from bill_order where id={0}", orderId);
        }

        /// <summary>
        /// The printed fields of the template (name, remark, ...); the remark is the text of the
        /// fields 直接打印1 to 直接打印3.
        /// </summary>
        public DataTable GetTemplateStaticInfos(int shipTemplateId)
        {
            return new LogisticsTemplateService().GetItems(shipTemplateId);
        }
    }
}
