/*
 * Lets the user pick a shop and a date range, then runs the update-trade controller inside a
 * progress form. The shop id and the range, widened to whole days, are passed to it; the result is
 * reported and the form closes on success. The shop list is bound in the constructor, so a shopId
 * above zero can preselect that shop right away; zero or less leaves the list's own default
 * choice.
 */
using System;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Refreshes the order states of a shop from its platform for the orders changed within the
    /// dates.
    /// </summary>
    public class UpdateTradeForm : Form
    {
        private readonly UpdateTradeController controller = new UpdateTradeController();
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        /// <summary>
        /// The range starts one week before today by default, and the end defaults to the current
        /// date.
        /// </summary>
        private readonly DateTimePicker dtpStart = new DateTimePicker { Width = 120, Format = DateTimePickerFormat.Short, Value = DateTime.Today.AddDays(-7) };
        private readonly DateTimePicker dtpEnd = new DateTimePicker { Width = 120, Format = DateTimePickerFormat.Short };

        public UpdateTradeForm(int shopId)
        {
            Text = "更新订单状态";
            Width = 640;
            Height = 110;
            StartPosition = FormStartPosition.CenterParent;
            Button btnUpdate = new Button { Text = "更新", AutoSize = true };
            btnUpdate.Click += (s, e) => UpdateTrade();
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            panel.Controls.AddRange(new Control[] { cboShop, new Label { Text = "从", AutoSize = true }, dtpStart, new Label { Text = "到", AutoSize = true }, dtpEnd, btnUpdate });
            Controls.Add(panel);
            U.Bind(cboShop, controller.GetAllShopInfo(), "name", "id");
            if (shopId > 0) cboShop.SelectedValue = shopId;
        }

        private void UpdateTrade()
        {
            // Nothing runs when no shop is chosen, for example when no shop rows were bound.
            if (cboShop.SelectedValue == null) return;
            // The code, name, text and progress mode are set on the shared controller right before
            // each run.
            controller.ExcCode = "UpdateTrade";
            controller.ExcName = "更新订单状态";
            controller.ExcText = "正在从网店读取订单状态...";
            controller.AutoChangeProgerss = true;
            NetShop.Common.ExcResult result = ProgressForm.Run(this, controller,
                new object[] { DataConvert.ToInt(cboShop.SelectedValue), dtpStart.Value.Date, dtpEnd.Value.Date.AddDays(1).AddSeconds(-1) });
            // On failure the result's exception message is shown and the form stays open, so the
            // user can try again.
            MessageBox.Show(this, result.ExcSuc ? "订单状态已更新" : "更新失败：" + result.Ex.Message);
            if (result.ExcSuc) Close();
        }
    }
}
