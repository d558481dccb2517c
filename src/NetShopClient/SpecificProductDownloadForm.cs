/*
 * Queues the download of chosen products or orders of one shop: the user picks a shop, selects
 * products or orders, and types one platform id per line. On Load it builds a shop table from
 * DownloadTaskController.OnDisplayShop with id, name and sysId, so Save can read both ids from the
 * chosen item. Save refuses an empty shop or id list, hands the trimmed ids to
 * SpecificProductDownloadController.OnSaveClose, and closes on success. ShowPayMessage updates the
 * two bottom labels from the controller, once on load and again after each failed save.
 */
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
    /// Downloads chosen products or orders of a shop: their ids on the platform (product ids or
    /// order codes), one a line. Shows what the user's service allows; a choice it does not allow
    /// is refused with a notice.
    /// </summary>
    public class SpecificProductDownloadForm : Form
    {
        private readonly SpecificProductDownloadController controller = new SpecificProductDownloadController();
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        private readonly RadioButton rdoProduct = new RadioButton { Text = "商品", AutoSize = true, Checked = true };
        private readonly RadioButton rdoOrder = new RadioButton { Text = "订单", AutoSize = true };
        private readonly TextBox txtKeys = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        /// <summary>
        /// Both labels' text and visibility come from ShowPayMessage.
        /// </summary>
        private readonly Label lblMessage = new Label { Dock = DockStyle.Bottom, Height = 20 };
        private readonly Label lblAction = new Label { Dock = DockStyle.Bottom, Height = 20 };

        public SpecificProductDownloadForm()
        {
            Text = "指定商品下载";
            Width = 520;
            Height = 420;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "店铺", AutoSize = true }, cboShop, rdoProduct, rdoOrder, new Label { Text = "编号（每行一个）", AutoSize = true } });
            Button save = new Button { Text = "保存", Dock = DockStyle.Bottom };
            save.Click += (s, e) => Save();
            // The fill text box is added first, so the docked labels, button and top bar are laid
            // out before it takes the remaining space.
            Controls.Add(txtKeys);
            Controls.Add(lblMessage);
            Controls.Add(lblAction);
            Controls.Add(save);
            Controls.Add(top);
            Load += (s, e) =>
            {
                // The sysId column is kept because Save passes it to OnSaveClose along with the
                // id.
                DataTable shops = new DataTable();
                shops.Columns.Add("id", typeof(int));
                shops.Columns.Add("name");
                shops.Columns.Add("sysId", typeof(int));
                foreach (Entity shop in new DownloadTaskController().OnDisplayShop())
                {
                    shops.Rows.Add(shop.GetInt("id"), shop.GetString("name"), shop.GetInt("sysId"));
                }
                U.Bind(cboShop, shops, "name", "id");
                ShowPayMessage();
            };
        }

        private void ShowPayMessage()
        {
            string serviceCode, message, action;
            bool messageShow, actionShow, isNoLimit;
            int todayUseCount;
            // Only the message and action texts and their visibility flags are used; the other
            // outputs are ignored.
            controller.GetPayMessage(out serviceCode, out message, out messageShow, out action, out actionShow, out isNoLimit, out todayUseCount);
            lblMessage.Text = message;
            lblMessage.Visible = messageShow;
            lblAction.Text = action;
            lblAction.Visible = actionShow;
        }

        private void Save()
        {
            // Null when no shop is chosen or the item is not a DataRowView, and either case is
            // refused below.
            DataRowView shop = cboShop.SelectedItem as DataRowView;
            // Blank and all-space lines are dropped and each kept line is trimmed, so "  123 ", ""
            // and "456" give the keys "123" and "456".
            List<DownloadTaskDetailDTO> keys = txtKeys.Lines.Where(l => l.Trim().Length > 0).Select(l => new DownloadTaskDetailDTO { DataKey = l.Trim() }).ToList();
            if (shop == null || keys.Count == 0)
            {
                MessageBox.Show(this, "请选择店铺并填写编号", Text);
                return;
            }
            // The last argument is true for products and false for orders.
            if (controller.OnSaveClose(keys, DataConvert.ToInt(shop["id"]), DataConvert.ToInt(shop["sysId"]), rdoProduct.Checked))
            {
                MessageBox.Show(this, "已加入下载任务", Text);
                Close();
                return;
            }
            // After a failed save, AddSpecificProductFailForm opens unless the user config
            // AppConfig/Navigate/address reads as true. Either way the labels are refreshed.
            if (!DataConvert.ToBoolean(new BaseController().GetUserConfig("AppConfig", "Navigate", "address")))
            {
                using (AddSpecificProductFailForm f = new AddSpecificProductFailForm()) f.ShowDialog(this);
            }
            ShowPayMessage();
        }
    }
}
