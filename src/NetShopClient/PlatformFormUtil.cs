using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;

namespace NetShop.Client.View
{
    /// <summary>
    /// What the platform product screens (Amazon, Pinju, QQ buy, Tmall) share: buttons, the shops of
    /// a platform, the chosen rows, and running a controller's job with the progress form.
    /// </summary>
    internal static class PlatformFormUtil
    {
        public static Button NewButton(string text, Action click)
        {
            Button b = new Button { Text = text, AutoSize = true };
            b.Click += (s, e) => click();
            return b;
        }

        public static DataGridView NewGrid()
        {
            return new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        }

        /// <summary>
        /// Fills the combo boxes with the user's shops of the platform sysId.
        /// </summary>
        public static void LoadShops(BaseController controller, int sysId, params ComboBox[] boxes)
        {
            foreach (Entity shop in controller.GetShopList().Where(s => s.GetInt("sysId") == sysId))
            {
                foreach (ComboBox box in boxes)
                {
                    box.Items.Add(new ProductListForm.Item(shop.GetInt("id"), shop.GetString("name")));
                }
            }
            foreach (ComboBox box in boxes)
            {
                if (box.Items.Count > 0) box.SelectedIndex = 0;
            }
        }

        public static int SelectedId(ComboBox box)
        {
            return box.SelectedItem == null ? 0 : ((ProductListForm.Item)box.SelectedItem).Id;
        }

        public static List<int> SelectedIds(DataGridView grid)
        {
            return grid.SelectedRows.Cast<DataGridViewRow>().Select(r => DataConvert.ToInt(r.Cells["id"].Value)).OrderBy(i => i).ToList();
        }

        /// <summary>
        /// Runs a job of the controller with the progress form; null (after a message) when it failed.
        /// </summary>
        public static NetShop.Common.ExcResult Run(Form owner, BaseController controller, string code, string name, params object[] args)
        {
            controller.ExcCode = code;
            controller.ExcName = name;
            controller.ExcText = "正在" + name + "...";
            NetShop.Common.ExcResult r = ProgressForm.Run(owner, controller, args);
            if (!r.ExcSuc)
            {
                MessageBox.Show(owner, name + "失败：" + (r.Ex == null ? "" : r.Ex.Message), owner.Text);
                return null;
            }
            return r;
        }

        /// <summary>
        /// Runs a job that gives the number of products it failed on, and tells that number.
        /// </summary>
        public static void RunCounted(Form owner, BaseController controller, string code, string name, params object[] args)
        {
            NetShop.Common.ExcResult r = Run(owner, controller, code, name, args);
            if (r != null && r.ResultList.Count > 0 && DataConvert.ToInt(r.ResultList[0]) > 0)
            {
                MessageBox.Show(owner, "有" + r.ResultList[0] + "个商品" + name + "失败", owner.Text);
            }
        }

        /// <summary>
        /// A label and a control as one row of a two-column panel.
        /// </summary>
        public static void AddRow(TableLayoutPanel panel, string label, Control control)
        {
            panel.Controls.Add(new Label { Text = label, AutoSize = true });
            panel.Controls.Add(control);
        }

        public static TableLayoutPanel NewPanel()
        {
            TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8), AutoScroll = true };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            return panel;
        }
    }
}
