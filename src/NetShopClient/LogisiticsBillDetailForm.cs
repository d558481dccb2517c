/*
 * Edits one courier bill through LogisiticsBillDetailPresenter and a LogisticsBillFields panel. On
 * Load it asks for the panel's lists (answered in AfterOnLoad) and then for the bill (answered in
 * BindDetail), whose data set holds a bill table and a goods table. The first bill row is kept and
 * shown; Save rebuilds a DTO from that row's ids and the panel's edits, and the form closes once
 * AfterEditLogisticsBill reports no error.
 */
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
        private readonly LogisticsBillFields fields = new LogisticsBillFields();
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
            Controls.Add(gridGoods);
            Controls.Add(fields.NewPanel(130, chkPrint, btnSave));
            Load += (s, e) => { presenter.OnLoad(); presenter.BindDetail(billId, null); };
        }

        public void AfterOnLoad(DataSet ds, Exception ex)
        {
            fields.ShowLists(this, ds, ex, "（无）");
        }

        public void BindDetail(int billId, DataSet ds, Exception ex)
        {
            // An error or an empty bill table leaves bill null, so Save then does nothing.
            if (ex != null || ds.Tables["bill"].Rows.Count == 0)
            {
                MessageBox.Show(this, "绑定快递单详细信息时出错" + (ex == null ? "" : "：" + ex.Message));
                return;
            }
            bill = ds.Tables["bill"].Rows[0];
            Text = "快递单详情 " + bill["orderCode"];
            fields.Show(bill);
            // isPrint is stored as a number, and only 1 counts as printed.
            chkPrint.Checked = DataConvert.ToInt(bill["isPrint"]) == 1;
            gridGoods.DataSource = ds.Tables["goods"];
        }

        private void Save()
        {
            if (bill == null) return;
            // Order, template and address ids are copied from the bound row so saving keeps them,
            // while the panel fills the fields the user can change; a company id of 0 or less is
            // saved as an empty name.
            presenter.EditLogisticsBill(fields.Fill(new LogisiticsBillDetailDTO
            {
                Id = billId,
                OrderId = DataConvert.ToInt(bill["bill_order_id"]),
                OrderCode = DataConvert.ToString(bill["orderCode"]),
                LogisticsCompany = fields.CompanyId > 0 ? fields.CompanyName : "",
                ShipTemplateId = DataConvert.ToInt(bill["shipTemplateId"]),
                DeliveryAddressId = DataConvert.ToInt(bill["deliveryAddressId"]),
                IsPrint = chkPrint.Checked
            }));
        }

        public void AfterEditLogisticsBill(Exception ex)
        {
            // Closes only after a successful save.
            if (ex != null) MessageBox.Show(this, "保存快递单失败：" + ex.Message);
            else Close();
        }
    }
}
