/*
 * Shows the given orders in an editable three-column table, one row per order in the same order,
 * so row i of the table and orders[i] stay paired through Save. The company list holds
 * self-created logistics companies, and choosing one shows its number rule and last used number.
 * Save gathers the non-empty numbers under the chosen company and hands them to the controller. An
 * ArgumentException is shown and keeps the form open; otherwise the last number is stored for the
 * company.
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
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Fills in the waybill numbers of orders for one courier; each number must match the
    /// courier's rule. The courier's last number is kept to start from next time.
    /// </summary>
    public class LogisticsNoForm : Form
    {
        private readonly OrderListController controller = new OrderListController();
        private readonly ComboBox cboCompany = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        private readonly Label lblRule = new Label { AutoSize = true };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };
        private readonly DataTable table = new DataTable();
        /// <summary>
        /// Index-aligned with the table rows, which is how Save pairs numbers with order ids.
        /// </summary>
        private readonly List<DataRow> orders;

        public LogisticsNoForm(List<DataRow> orders)
        {
            this.orders = orders;
            Text = "填写运单号";
            Width = 620;
            Height = 400;
            StartPosition = FormStartPosition.CenterParent;
            Button btnSave = new Button { Text = "保存", AutoSize = true };
            btnSave.Click += (s, e) => Save();
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "物流公司", AutoSize = true }, cboCompany, lblRule, btnSave });
            Controls.Add(grid);
            Controls.Add(top);
            foreach (string c in new[] { "订单编号", "买家", "运单号" }) table.Columns.Add(c);
            foreach (DataRow o in orders) table.Rows.Add(o["orderCode"], o["buyerNick"], o["logisticsNo"]);
            // Only the waybill number column can be edited.
            table.Columns[0].ReadOnly = table.Columns[1].ReadOnly = true;
            grid.DataSource = table;
            // The handler is wired before binding, so the selection made by binding can already
            // show the first company's rule.
            cboCompany.SelectedIndexChanged += (s, e) => ShowCompany();
            U.Bind(cboCompany, new OrderBatchPostPrdController().GetSelfCreateLogistics(), "name", "id");
        }

        private int CompanyId
        {
            get { return DataConvert.ToInt(cboCompany.SelectedValue); }
        }

        private void ShowCompany()
        {
            Entity company = controller.GetShipCompany(CompanyId);
            // For an unknown company the rule label keeps its old text.
            if (company == null) return;
            lblRule.Text = "单号规则：" + controller.GetLogisticsNoRule(CompanyId) + "  上次单号：" + company.GetString("lastMailNo");
        }

        private void Save()
        {
            // Commits a cell still being edited, so its text reaches the table before it is read.
            grid.EndEdit();
            List<OrderSaveMessageDTO> list = new List<OrderSaveMessageDTO>();
            // Table rows keep their order even when the grid is sorted, because sorting works on
            // the view, so index i still matches orders[i].
            for (int i = 0; i < orders.Count; i++)
            {
                string no = DataConvert.ToString(table.Rows[i][2]).Trim();
                // Orders with a blank number are left out of the save.
                if (no.Length == 0) continue;
                // Every entry takes the company selected at the moment of saving.
                list.Add(new OrderSaveMessageDTO { OrderId = DataConvert.ToInt(orders[i]["id"]), OrderCode = DataConvert.ToString(orders[i]["orderCode"]), ShipCompanyId = CompanyId, LogisticsCompany = cboCompany.Text, LogisticsNo = no });
            }
            try
            {
                // An ArgumentException shows its message, leaves the form open and skips the
                // last-number update.
                controller.SaveLogisticsNo(list);
            }
            catch (ArgumentException ex)
            {
                MessageBox.Show(this, ex.Message);
                return;
            }
            // The stored number is the last non-empty one in table order, not the greatest.
            // Example: numbers A100, blank, A102 store A102. When no number is given, nothing is
            // stored.
            if (list.Count > 0) controller.SaveLastMailNo(list.Last().LogisticsNo, CompanyId);
            MessageBox.Show(this, "已保存 " + list.Count + " 个运单号");
            Close();
        }
    }
}
