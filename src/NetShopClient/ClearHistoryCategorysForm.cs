/*
 * Lets the user pick a platform, type a keyword and query, then shows the categories the
 * controller returns in a grid.
 */
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The categories of a platform, found by a keyword.
    /// </summary>
    public class ClearHistoryCategorysForm : Form
    {
        public ClearHistoryCategorysForm()
        {
            ClearHistoryCategorysController controller = new ClearHistoryCategorysController();
            Text = "历史类目";
            Width = 600;
            Height = 400;
            StartPosition = FormStartPosition.CenterParent;
            ComboBox cboSys = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
            TextBox txtKeyword = new TextBox { Width = 160 };
            Button btnQuery = new Button { Text = "查询" };
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "平台", AutoSize = true }, cboSys, new Label { Text = "关键字", AutoSize = true }, txtKeyword, btnQuery });
            Controls.Add(grid);
            Controls.Add(top);
            // Queries only on the button, never on a platform change, and passes the keyword text
            // unchanged.
            btnQuery.Click += (s, e) => grid.DataSource = controller.GetSysSortInfo(DataConvert.ToInt(cboSys.SelectedValue), txtKeyword.Text);
            Load += (s, e) =>
            {
                // The platforms are bound when the form loads.
                U.Bind(cboSys, controller.GetAllSysInfo(), "name", "id");
            };
        }
    }
}
