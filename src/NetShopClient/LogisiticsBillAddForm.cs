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
    /// Adds courier bills: one for each order chosen (its receiver and courier), or one filled in
    /// by hand for a shop.
    /// </summary>
    public class LogisiticsBillAddForm : Form, ILogisiticsBillAddView
    {
        private readonly LogisiticsBillAddPresenter presenter;
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly ComboBox cboCompany = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly TextBox txtReceiver = new TextBox { Width = 100 };
        private readonly TextBox txtDistrict = new TextBox { Width = 160 };
        private readonly TextBox txtStreet = new TextBox { Width = 220 };
        private readonly TextBox txtMobile = new TextBox { Width = 110 };
        private readonly TextBox txtPhone = new TextBox { Width = 110 };
        private readonly TextBox txtZip = new TextBox { Width = 70 };
        private readonly TextBox txtNo = new TextBox { Width = 140 };
        private readonly TextBox txtRemark = new TextBox { Width = 220 };
        private readonly TextBox txtResult = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

        public LogisiticsBillAddForm()
        {
            presenter = new LogisiticsBillAddPresenter(this);
            Text = "新建快递单";
            Width = 720;
            Height = 380;
            StartPosition = FormStartPosition.CenterParent;
            Button btnOrders = new Button { Text = "为订单添加…", AutoSize = true };
            Button btnAdd = new Button { Text = "添加", AutoSize = true };
            btnOrders.Click += (s, e) => AddForOrders();
            btnAdd.Click += (s, e) => presenter.AddNewLogisticsBill(new LogisiticsBillDetailDTO
            {
                ShopId = DataConvert.ToInt(cboShop.SelectedValue),
                ShipCompanyId = DataConvert.ToInt(cboCompany.SelectedValue),
                LogisticsCompany = cboCompany.Text,
                ReceiverName = txtReceiver.Text,
                ReceiverDistrict = txtDistrict.Text,
                ReceiverStreetAddress = txtStreet.Text,
                ReceiverMobile = txtMobile.Text,
                ReceiverPhone = txtPhone.Text,
                ReceiverZip = txtZip.Text,
                LogisticsNo = txtNo.Text,
                Remark = txtRemark.Text
            });
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 150 };
            panel.Controls.AddRange(new Control[] { new Label { Text = "店铺", AutoSize = true }, cboShop, new Label { Text = "快递公司", AutoSize = true }, cboCompany,
                new Label { Text = "运单号", AutoSize = true }, txtNo, btnOrders,
                new Label { Text = "收货人", AutoSize = true }, txtReceiver, new Label { Text = "地区", AutoSize = true }, txtDistrict,
                new Label { Text = "地址", AutoSize = true }, txtStreet, new Label { Text = "手机", AutoSize = true }, txtMobile,
                new Label { Text = "电话", AutoSize = true }, txtPhone, new Label { Text = "邮编", AutoSize = true }, txtZip,
                new Label { Text = "备注", AutoSize = true }, txtRemark, btnAdd });
            Controls.Add(txtResult);
            Controls.Add(panel);
            Load += (s, e) => presenter.OnLoad();
        }

        public void AfterOnLoad(DataSet ds, Exception ex)
        {
            if (ex != null) MessageBox.Show(this, "获取网店列表时出错：" + ex.Message);
            if (ds.Tables.Count < 2) return;
            cboShop.DisplayMember = "name";
            cboShop.ValueMember = "id";
            cboShop.DataSource = ds.Tables[0];
            LogisiticsBillQueryForm.Bind(cboCompany, ds.Tables[1], "（订单的快递公司）");
        }

        /// <summary>
        /// A bill for each order chosen, with the courier company chosen here (else the order's).
        /// </summary>
        private void AddForOrders()
        {
            using (ChooseOrderBillForm f = new ChooseOrderBillForm())
            {
                if (f.ShowDialog(this) != DialogResult.OK) return;
                int companyId = DataConvert.ToInt(cboCompany.SelectedValue);
                foreach (int orderId in f.SelectedOrderIds)
                {
                    presenter.AddNewLogisticsBill(new LogisiticsBillDetailDTO
                    {
                        OrderId = orderId,
                        ShipCompanyId = companyId,
                        LogisticsCompany = companyId > 0 ? cboCompany.Text : null
                    });
                }
            }
        }

        public void AfterAddNewBill(bool addbill, string addbillErrorMsg)
        {
            txtResult.AppendText((addbill ? "已添加快递单" : "未添加：" + addbillErrorMsg) + Environment.NewLine);
        }
    }
}
