/*
 * Collects filters for the courier bill list in a dialog. The presenter gets this form as its view
 * and is asked for the shop and courier lists only when the form loads; AfterOnLoad binds whatever
 * lists it is given. The query button only closes the dialog with OK, and the caller then reads
 * Query. Query builds a new DTO from the controls on each read.
 */
using System;
using System.Data;
using System.Windows.Forms;
using CommonUtil;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// A query of the courier bills: shop, courier company, order code, receiver, waybill number
    /// and whether printed.
    /// </summary>
    public class LogisiticsBillQueryForm : Form, ILogisiticsBillQueryView
    {
        private readonly LogisiticsBillQueryPresenter presenter;
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly ComboBox cboCompany = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly ComboBox cboPrint = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
        private readonly TextBox txtOrderCode = new TextBox { Width = 140 };
        private readonly TextBox txtReceiver = new TextBox { Width = 100 };
        private readonly TextBox txtNo = new TextBox { Width = 140 };

        public LogisiticsBillQueryForm()
        {
            presenter = new LogisiticsBillQueryPresenter(this);
            Text = "查询快递单";
            Width = 560;
            Height = 200;
            StartPosition = FormStartPosition.CenterParent;
            // The item order fixes IsPrint in Query, so these three must stay in this order.
            cboPrint.Items.AddRange(new object[] { "全部", "未打印", "已打印" });
            cboPrint.SelectedIndex = 0;
            Button btnOk = new Button { Text = "查询", AutoSize = true };
            // Nothing is checked here; every press closes the dialog with OK.
            btnOk.Click += (s, e) => { DialogResult = DialogResult.OK; Close(); };
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            panel.Controls.AddRange(new Control[] { new Label { Text = "店铺", AutoSize = true }, cboShop, new Label { Text = "快递公司", AutoSize = true }, cboCompany,
                new Label { Text = "订单编号", AutoSize = true }, txtOrderCode, new Label { Text = "收货人", AutoSize = true }, txtReceiver,
                new Label { Text = "运单号", AutoSize = true }, txtNo, cboPrint, btnOk });
            Controls.Add(panel);
            Load += (s, e) => presenter.Onload();
        }

        /// <summary>
        /// The query as filled in.
        /// </summary>
        public LogisiticsBillListDTO Query
        {
            get
            {
                // IsPrint is the selected index minus one: 全部 gives -1, 未打印 gives 0 and 已打印 gives
                // 1. Text fields are passed as typed, without trimming.
                return new LogisiticsBillListDTO
                {
                    ShopId = DataConvert.ToInt(cboShop.SelectedValue),
                    ShipCompanyId = DataConvert.ToInt(cboCompany.SelectedValue),
                    OrderCode = txtOrderCode.Text,
                    ReceiverName = txtReceiver.Text,
                    LogisticsNo = txtNo.Text,
                    IsPrint = cboPrint.SelectedIndex - 1
                };
            }
        }

        public void AfterOnLoad(DataSet ds, Exception ex)
        {
            // An error is shown but does not stop the binding below.
            if (ex != null) MessageBox.Show(this, "获取网店列表时出错：" + ex.Message);
            // With fewer than two tables, both lists stay unbound.
            if (ds.Tables.Count < 2) return;
            // Table 0 holds the shops and table 1 the couriers, and each list is headed by an all
            // entry.
            U.BindAll(cboShop, ds.Tables[0], "name", "全部店铺");
            U.BindAll(cboCompany, ds.Tables[1], "name", "全部快递公司");
        }

    }
}
