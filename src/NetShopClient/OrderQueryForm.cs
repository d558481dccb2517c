/*
 * Collects an order search in a modal dialog. The constructor fills the shop list from the
 * controller and the state list from the order state dictionary, and puts a catch-all entry at the
 * head of each list. The query button closes the dialog with OK. Query reads the controls each
 * time it is called, so the caller reads it after the dialog returns and turns the current choices
 * into an order list filter.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.OperateUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The order list's advanced query: shop, state, order code, buyer and trade dates.
    /// </summary>
    public class OrderQueryForm : Form
    {
        private readonly OrderQueryController controller = new OrderQueryController();
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        private readonly ComboBox cboState = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        private readonly TextBox txtCode = new TextBox { Width = 200 };
        private readonly TextBox txtBuyer = new TextBox { Width = 200 };
        /// <summary>
        /// Both pickers start unchecked, so a date bound is off until the user ticks it; Query
        /// turns an unchecked picker into null.
        /// </summary>
        private readonly DateTimePicker dtpStart = new DateTimePicker { ShowCheckBox = true, Checked = false, Width = 200, Format = DateTimePickerFormat.Short };
        private readonly DateTimePicker dtpEnd = new DateTimePicker { ShowCheckBox = true, Checked = false, Width = 200, Format = DateTimePickerFormat.Short };

        public OrderQueryForm()
        {
            Text = "高级查询";
            Width = 340;
            Height = 330;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            panel.Controls.AddRange(new Control[] { cboShop, cboState, new Label { Text = "订单编号", AutoSize = true }, txtCode,
                new Label { Text = "买家", AutoSize = true }, txtBuyer, new Label { Text = "下单时间从 / 到", AutoSize = true }, dtpStart, dtpEnd });
            Button btnOk = new Button { Text = "查询", Dock = DockStyle.Bottom };
            // DialogResult is set before Close so that the caller of ShowDialog can tell a query
            // from a dismissal.
            btnOk.Click += (s, e) => { DialogResult = DialogResult.OK; Close(); };
            Controls.Add(panel);
            Controls.Add(btnOk);
            // Key 0 is the entry meaning no shop filter; the real shops follow with their ids from
            // the controller's list.
            cboShop.Items.Add(new KeyValuePair<int, string>(0, "全部店铺"));
            foreach (Entity shop in controller.Onload()) cboShop.Items.Add(new KeyValuePair<int, string>(shop.GetInt("id"), shop.GetString("name")));
            // Key -1 is the entry for every state, kept apart from the keys that the cast enum
            // values of the state dictionary give.
            cboState.Items.Add(new KeyValuePair<int, string>(-1, "全部状态"));
            foreach (KeyValuePair<OrderStatusEnum, string> s in OrderStateDictionary.Instance) cboState.Items.Add(new KeyValuePair<int, string>((int)s.Key, s.Value));
            // The items are KeyValuePair values, so the lists show their Value text; Query casts
            // SelectedItem back to KeyValuePair<int, string> to read the key.
            cboShop.DisplayMember = cboState.DisplayMember = "Value";
            // Selecting index 0 in both lists makes SelectedItem non-null, which the casts in
            // Query need.
            cboShop.SelectedIndex = cboState.SelectedIndex = 0;
        }

        /// <summary>
        /// The query made.
        /// </summary>
        public OrderListDTO Query
        {
            get
            {
                // The start date is cut to midnight. The end date is moved to the last second of
                // its day, so an end picked on the 5th gives 23:59:59 on the 5th and that day's
                // trades are included. The order code and buyer are passed as typed, untrimmed.
                return new OrderListDTO
                {
                    ShopId = ((KeyValuePair<int, string>)cboShop.SelectedItem).Key,
                    State = ((KeyValuePair<int, string>)cboState.SelectedItem).Key,
                    OrderCode = txtCode.Text,
                    BuyerNick = txtBuyer.Text,
                    TradeTimeStart = dtpStart.Checked ? dtpStart.Value.Date : (System.DateTime?)null,
                    TradeTimeEnd = dtpEnd.Checked ? dtpEnd.Value.Date.AddDays(1).AddSeconds(-1) : (System.DateTime?)null
                };
            }
        }
    }
}
