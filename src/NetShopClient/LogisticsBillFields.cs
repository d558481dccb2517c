/*
 * Holds the controls of one courier bill, so the new-bill and detail screens share one layout and
 * one mapping. A form puts the controls on a panel with NewPanel, fills the shop and courier lists
 * from its load result with ShowLists, shows a stored bill row with Show and copies the edits into
 * a DTO with Fill. The controls are made once per instance, and in WinForms a control has one
 * parent, so each instance belongs on one panel. ShowLists must run before Show, so that selecting
 * by value can find the items.
 */
using System;
using System.Data;
using System.Windows.Forms;
using CommonUtil;
using NetShopClientDTO;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// What the courier-bill screens (new, detail) share: the shop, courier company, waybill number,
    /// receiver and remark of a bill, their lists and their values in a LogisiticsBillDetailDTO.
    /// </summary>
    internal class LogisticsBillFields
    {
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly ComboBox cboCompany = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly TextBox txtNo = new TextBox { Width = 140 };
        private readonly TextBox txtReceiver = new TextBox { Width = 100 };
        private readonly TextBox txtDistrict = new TextBox { Width = 160 };
        private readonly TextBox txtStreet = new TextBox { Width = 220 };
        private readonly TextBox txtMobile = new TextBox { Width = 110 };
        private readonly TextBox txtPhone = new TextBox { Width = 110 };
        private readonly TextBox txtZip = new TextBox { Width = 70 };
        private readonly TextBox txtRemark = new TextBox { Width = 220 };

        /// <summary>
        /// The selected company's value, converted to an int.
        /// </summary>
        public int CompanyId
        {
            get { return DataConvert.ToInt(cboCompany.SelectedValue); }
        }

        /// <summary>
        /// The text shown in the company list, whatever entry that is.
        /// </summary>
        public string CompanyName
        {
            get { return cboCompany.Text; }
        }

        /// <summary>
        /// The fields on a panel at the top: afterNo follows the waybill number, last ends the panel.
        /// </summary>
        public FlowLayoutPanel NewPanel(int height, Control afterNo, Control last)
        {
            // The height is fixed by the caller instead of sizing to the contents.
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Top, Height = height };
            // afterNo and last go into the flow exactly where given, so a caller's buttons appear
            // after the waybill number and at the end.
            panel.Controls.AddRange(new Control[] { new Label { Text = "店铺", AutoSize = true }, cboShop, new Label { Text = "快递公司", AutoSize = true }, cboCompany,
                new Label { Text = "运单号", AutoSize = true }, txtNo, afterNo,
                new Label { Text = "收货人", AutoSize = true }, txtReceiver, new Label { Text = "地区", AutoSize = true }, txtDistrict,
                new Label { Text = "地址", AutoSize = true }, txtStreet, new Label { Text = "手机", AutoSize = true }, txtMobile,
                new Label { Text = "电话", AutoSize = true }, txtPhone, new Label { Text = "邮编", AutoSize = true }, txtZip,
                new Label { Text = "备注", AutoSize = true }, txtRemark, last });
            return panel;
        }

        /// <summary>
        /// The shops and courier companies the presenter's OnLoad gave; noCompany heads the companies.
        /// </summary>
        public void ShowLists(Form form, DataSet ds, Exception ex, string noCompany)
        {
            // An error is shown, and the binding is still attempted.
            if (ex != null) MessageBox.Show(form, "获取网店列表时出错：" + ex.Message);
            if (ds.Tables.Count < 2) return;
            // Shops get no head entry, unlike the company list, which is headed by noCompany.
            U.Bind(cboShop, ds.Tables[0], "name", "id");
            U.BindAll(cboCompany, ds.Tables[1], "name", noCompany);
        }

        public void Show(DataRow bill)
        {
            // Both selections are by value, so they only take effect once ShowLists has bound the
            // lists.
            cboShop.SelectedValue = DataConvert.ToInt(bill["shopId"]);
            cboCompany.SelectedValue = DataConvert.ToInt(bill["shipCompanyId"]);
            txtNo.Text = DataConvert.ToString(bill["logisticsNo"]);
            txtReceiver.Text = DataConvert.ToString(bill["receiverName"]);
            txtDistrict.Text = DataConvert.ToString(bill["receiverDistrict"]);
            txtStreet.Text = DataConvert.ToString(bill["receiverStreetAddress"]);
            txtMobile.Text = DataConvert.ToString(bill["receiverMobile"]);
            txtPhone.Text = DataConvert.ToString(bill["receiverPhone"]);
            txtZip.Text = DataConvert.ToString(bill["receiverZip"]);
            txtRemark.Text = DataConvert.ToString(bill["remark"]);
        }

        /// <summary>
        /// Puts the shop, courier company id, waybill number, receiver and remark into the bill.
        /// </summary>
        public LogisiticsBillDetailDTO Fill(LogisiticsBillDetailDTO dto)
        {
            // Texts are copied untrimmed, and the same DTO is returned so the call can be chained.
            dto.ShopId = DataConvert.ToInt(cboShop.SelectedValue);
            dto.ShipCompanyId = CompanyId;
            dto.LogisticsNo = txtNo.Text;
            dto.ReceiverName = txtReceiver.Text;
            dto.ReceiverDistrict = txtDistrict.Text;
            dto.ReceiverStreetAddress = txtStreet.Text;
            dto.ReceiverMobile = txtMobile.Text;
            dto.ReceiverPhone = txtPhone.Text;
            dto.ReceiverZip = txtZip.Text;
            dto.Remark = txtRemark.Text;
            return dto;
        }
    }
}
