/*
 * A dialog that lists the orders returned for the shop and buyer entered, under the condition
 * o.isPrint=0, and lets several be selected. The presenter loads the shops on Load and answers
 * queries through AfterBindingGrid. When OK closes the dialog, the caller reads SelectedOrderIds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Chooses orders whose courier bill is not printed yet, to add a courier bill for them.
    /// </summary>
    public class ChooseOrderBillForm : Form, IChooseOrderBillView
    {
        private readonly ChooseOrderBillPresenter presenter;
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly TextBox txtBuyer = new TextBox { Width = 120 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };

        public ChooseOrderBillForm()
        {
            presenter = new ChooseOrderBillPresenter(this);
            Text = "选择订单添加物流单";
            Width = 820;
            Height = 460;
            StartPosition = FormStartPosition.CenterParent;
            Button btnQuery = new Button { Text = "查询", AutoSize = true };
            Button btnOk = new Button { Text = "确定", AutoSize = true };
            // The filter string is passed to the presenter as is. It limits the query to orders
            // with isPrint 0.
            btnQuery.Click += (s, e) => presenter.OnBindingGrid(new OrderListDTO { ShopId = DataConvert.ToInt(cboShop.SelectedValue), BuyerNick = txtBuyer.Text }, "o.isPrint=0");
            // The caller checks DialogResult.OK and then reads SelectedOrderIds.
            btnOk.Click += (s, e) => { DialogResult = DialogResult.OK; Close(); };
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "店铺", AutoSize = true }, cboShop, new Label { Text = "买家", AutoSize = true }, txtBuyer, btnQuery, btnOk });
            Controls.Add(grid);
            Controls.Add(top);
            Load += (s, e) => presenter.Onload();
        }

        /// <summary>
        /// The ids of the chosen orders.
        /// </summary>
        public List<int> SelectedOrderIds
        {
            // Reads the id of each selected row from its bound DataRowView, so the grid must be
            // bound to a DataTable. It returns an empty list when nothing is selected.
            get { return grid.SelectedRows.Cast<DataGridViewRow>().Select(r => DataConvert.ToInt(((DataRowView)r.DataBoundItem).Row["id"])).ToList(); }
        }

        public void AfterOnLoad(DataTable listShop, Exception ex)
        {
            // The error is shown, but binding still goes ahead with whatever table came back.
            if (ex != null) MessageBox.Show(this, "获取网店列表时出错：" + ex.Message);
            U.Bind(cboShop, listShop, "name", "id");
        }

        public void AfterBindingGrid(DataTable dt, Exception ex)
        {
            // As with the shops, the grid is bound even after an error.
            if (ex != null) MessageBox.Show(this, "获取订单列表时出错：" + ex.Message);
            grid.DataSource = dt;
        }
    }
}
