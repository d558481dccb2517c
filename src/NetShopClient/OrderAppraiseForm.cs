/*
 * Rates one or several orders with a level, an optional bad-rating reason and a text, and can also
 * upload the rating. The levels and reasons are loaded for the platform of the first order. With
 * one order, AppraisePresenter lists its products through DisplayAppraiseProduct and saves through
 * OnCommit, then reports back in AfterCommit. With several orders, the grid lists the orders and
 * the batch controller saves them under a progress window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Rates orders: one order through AppraisePresenter, showing its products and their
    /// ratings; several at once through OrderBatchAppraiseController.
    /// </summary>
    public class OrderAppraiseForm : Form, IAppraiseView
    {
        private readonly OrderBatchAppraiseController controller = new OrderBatchAppraiseController();
        private readonly AppraisePresenter presenter;
        private readonly ComboBox cboLevel = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 100 };
        private readonly ComboBox cboReason = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };
        private readonly TextBox txtContent = new TextBox { Width = 300 };
        private readonly CheckBox chkUpload = new CheckBox { Text = "保存后上传到网店", AutoSize = true, Checked = true };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        /// <summary>
        /// Rows from the order list. The first row gives the platform id, the order id for a single
        /// rating and, for a batch, the table shown, so the list must hold at least one row.
        /// </summary>
        private readonly List<DataRow> orders;
        private readonly int sysId;

        public OrderAppraiseForm(List<DataRow> orders)
        {
            this.orders = orders;
            presenter = new AppraisePresenter(this);
            sysId = DataConvert.ToInt(orders[0]["sysId"]);
            Text = orders.Count == 1 ? "评价订单 " + orders[0]["orderCode"] : "批量评价 " + orders.Count + " 个订单";
            Width = 760;
            Height = 420;
            StartPosition = FormStartPosition.CenterParent;
            Button btnSave = new Button { Text = "保存", AutoSize = true };
            btnSave.Click += (s, e) => Commit();
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { cboLevel, new Label { Text = "差评原因", AutoSize = true }, cboReason, new Label { Text = "评价内容", AutoSize = true }, txtContent, chkUpload, btnSave });
            Controls.Add(grid);
            Controls.Add(top);
            DataTable levels, reasons;
            controller.OnLoad(sysId, out levels, out reasons);
            U.Bind(cboLevel, levels, "name", "value");
            // An empty entry is placed first, so a rating can be saved with no bad-rating reason;
            // that reason is sent as an empty string.
            DataRow none = reasons.NewRow();
            none["value"] = "";
            none["name"] = "";
            reasons.Rows.InsertAt(none, 0);
            U.Bind(cboReason, reasons, "name", "value");
            if (orders.Count == 1)
            {
                // Double-click details exist only for a single order, whose grid holds product
                // ids.
                grid.CellDoubleClick += (s, e) => ShowDetail(e.RowIndex);
                presenter.OnDisplayAppraiseProduct(Dto());
            }
            else
            {
                // Filters the first row's table to the chosen order ids, e.g. id in (12,15), and
                // copies just three columns into a new table. Every chosen row has to come from
                // that same table.
                grid.DataSource = new DataView(orders[0].Table) { RowFilter = "id in (" + string.Join(",", orders.Select(r => DataConvert.ToInt(r["id"]))) + ")" }.ToTable(false, "orderCode", "buyerNick", "stateName");
            }
        }

        private AppraiseDTO Dto()
        {
            return new AppraiseDTO
            {
                OrderId = DataConvert.ToInt(orders[0]["id"]),
                AppraiseLevel = DataConvert.ToString(cboLevel.SelectedValue),
                BadReason = DataConvert.ToString(cboReason.SelectedValue),
                Content = txtContent.Text
            };
        }

        private void Commit()
        {
            if (orders.Count == 1)
            {
                presenter.OnCommit(Dto(), chkUpload.Checked);
                return;
            }
            OrderBatchAppraiseDTO dto = new OrderBatchAppraiseDTO
            {
                Orders = orders,
                AppraiseLevel = DataConvert.ToString(cboLevel.SelectedValue),
                BadReason = DataConvert.ToString(cboReason.SelectedValue),
                Content = txtContent.Text
            };
            // The progress window runs the controller's OnCommit with the DTO and the upload flag
            // as its arguments.
            controller.ExcCode = "OnCommit";
            controller.ExcName = "批量评价";
            NetShop.Common.ExcResult result = ProgressForm.Run(this, controller, new object[] { dto, chkUpload.Checked });
            // Shows either the saved message or the error text; after a failure the form stays
            // open so the user can retry.
            MessageBox.Show(this, result.ExcSuc ? "评价已保存" : result.Ex.Message);
            if (result.ExcSuc) Close();
        }

        private void ShowDetail(int rowIndex)
        {
            if (rowIndex < 0) return;
            // Reads the product id from the bound table at the clicked row's index.
            int productId = DataConvert.ToInt(((DataTable)grid.DataSource).Rows[rowIndex]["id"]);
            using (AppraiseDetailForm f = new AppraiseDetailForm(productId, sysId)) f.ShowDialog(this);
        }

        public void DisplayAppraiseProduct(IList<Entity> result)
        {
            DataTable dt = new DataTable();
            foreach (string c in new[] { "id", "productName", "productSellProperty", "price", "nums", "appraiseLevel", "content", "appraiseTime" }) dt.Columns.Add(c);
            // Copies each entity's fields by column name as strings into a new table, so every
            // grid column is text.
            foreach (Entity e in result) dt.Rows.Add(dt.Columns.Cast<DataColumn>().Select(c => (object)e.GetString(c.ColumnName)).ToArray());
            grid.DataSource = dt;
        }

        public void AfterCommit(Exception ex, bool suc)
        {
            if (ex != null)
            {
                MessageBox.Show(this, "保存评价失败：" + ex.Message);
                return;
            }
            // Reloads the products so the grid shows the rating just saved.
            presenter.OnDisplayAppraiseProduct(Dto());
            MessageBox.Show(this, chkUpload.Checked ? "评价已保存，并加入上传任务" : "评价已保存");
        }
    }
}
