using System;
using System.Data;
using System.Windows.Forms;
using CommonUtil;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;

namespace NetShop.Client.View
{
    /// <summary>
    /// One courier bill: its shop, courier, waybill number and receiver, which can be changed, and
    /// the goods of its order.
    /// </summary>
    public class LogisiticsBillDetailForm : Form, ILogisiticsBillDetailView
    {
        private readonly LogisiticsBillDetailPresenter presenter;
        private readonly int billId;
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
        private readonly CheckBox chkPrint = new CheckBox { Text = "已打印", AutoSize = true };
        private readonly DataGridView gridGoods = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        private DataRow bill;

        public LogisiticsBillDetailForm(int billId)
        {
            this.billId = billId;
            presenter = new LogisiticsBillDetailPresenter(this);
            Text = "快递单详情";
            Width = 760;
            Height = 460;
            StartPosition = FormStartPosition.CenterParent;
            Button btnSave = new Button { Text = "保存", AutoSize = true };
            btnSave.Click += (s, e) => Save();
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 130 };
            panel.Controls.AddRange(new Control[] { new Label { Text = "店铺", AutoSize = true }, cboShop, new Label { Text = "快递公司", AutoSize = true }, cboCompany,
                new Label { Text = "运单号", AutoSize = true }, txtNo, chkPrint,
                new Label { Text = "收货人", AutoSize = true }, txtReceiver, new Label { Text = "地区", AutoSize = true }, txtDistrict,
                new Label { Text = "地址", AutoSize = true }, txtStreet, new Label { Text = "手机", AutoSize = true }, txtMobile,
                new Label { Text = "电话", AutoSize = true }, txtPhone, new Label { Text = "邮编", AutoSize = true }, txtZip,
                new Label { Text = "备注", AutoSize = true }, txtRemark, btnSave });
            Controls.Add(gridGoods);
            Controls.Add(panel);
            Load += (s, e) => { presenter.OnLoad(); presenter.BindDetail(billId, null); };
        }

        public void AfterOnLoad(DataSet ds, Exception ex)
        {
            if (ex != null) MessageBox.Show(this, "获取网店列表时出错：" + ex.Message);
            if (ds.Tables.Count < 2) return;
            cboShop.DisplayMember = "name";
            cboShop.ValueMember = "id";
            cboShop.DataSource = ds.Tables[0];
            LogisiticsBillQueryForm.Bind(cboCompany, ds.Tables[1], "（无）");
        }

        public void BindDetail(int billId, DataSet ds, Exception ex)
        {
            if (ex != null || ds.Tables["bill"].Rows.Count == 0)
            {
                MessageBox.Show(this, "绑定快递单详细信息时出错" + (ex == null ? "" : "：" + ex.Message));
                return;
            }
            bill = ds.Tables["bill"].Rows[0];
            Text = "快递单详情 " + bill["orderCode"];
            cboShop.SelectedValue = DataConvert.ToInt(bill["shopId"]);
            cboCompany.SelectedValue = DataConvert.ToInt(bill["shipCompanyId"]);
            txtNo.Text = DataConvert.ToString(bill["logisticsNo"]);
            chkPrint.Checked = DataConvert.ToInt(bill["isPrint"]) == 1;
            txtReceiver.Text = DataConvert.ToString(bill["receiverName"]);
            txtDistrict.Text = DataConvert.ToString(bill["receiverDistrict"]);
            txtStreet.Text = DataConvert.ToString(bill["receiverStreetAddress"]);
            txtMobile.Text = DataConvert.ToString(bill["receiverMobile"]);
            txtPhone.Text = DataConvert.ToString(bill["receiverPhone"]);
            txtZip.Text = DataConvert.ToString(bill["receiverZip"]);
            txtRemark.Text = DataConvert.ToString(bill["remark"]);
            gridGoods.DataSource = ds.Tables["goods"];
        }

        private void Save()
        {
            if (bill == null) return;
            int companyId = DataConvert.ToInt(cboCompany.SelectedValue);
            presenter.EditLogisticsBill(new LogisiticsBillDetailDTO
            {
                Id = billId,
                ShopId = DataConvert.ToInt(cboShop.SelectedValue),
                OrderId = DataConvert.ToInt(bill["bill_order_id"]),
                OrderCode = DataConvert.ToString(bill["orderCode"]),
                ShipCompanyId = companyId,
                LogisticsCompany = companyId > 0 ? cboCompany.Text : "",
                LogisticsNo = txtNo.Text,
                ShipTemplateId = DataConvert.ToInt(bill["shipTemplateId"]),
                DeliveryAddressId = DataConvert.ToInt(bill["deliveryAddressId"]),
                ReceiverName = txtReceiver.Text,
                ReceiverDistrict = txtDistrict.Text,
                ReceiverStreetAddress = txtStreet.Text,
                ReceiverMobile = txtMobile.Text,
                ReceiverPhone = txtPhone.Text,
                ReceiverZip = txtZip.Text,
                Remark = txtRemark.Text,
                IsPrint = chkPrint.Checked
            });
        }

        public void AfterEditLogisticsBill(Exception ex)
        {
            if (ex != null) MessageBox.Show(this, "保存快递单失败：" + ex.Message);
            else Close();
        }
    }
}
