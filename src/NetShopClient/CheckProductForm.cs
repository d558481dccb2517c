/*
 * Lets the user pick a platform and lists the freight ways the controller returns for that
 * platform's id, rebinding the grid on each change.
 */
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The freight ways a platform offers for products waiting for sale.
    /// </summary>
    public class CheckProductForm : Form
    {
        public CheckProductForm()
        {
            CheckProductController controller = new CheckProductController();
            Text = "运费方式";
            Width = 420;
            Height = 300;
            StartPosition = FormStartPosition.CenterParent;
            ComboBox cboSys = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            Controls.Add(grid);
            Controls.Add(cboSys);
            // Each platform change rebinds the grid. The id is converted from the selected value,
            // and the key "yflx" is passed unchanged.
            cboSys.SelectedIndexChanged += (s, e) => grid.DataSource = controller.GetShipWayValue(DataConvert.ToInt(cboSys.SelectedValue), "yflx");
            Load += (s, e) =>
            {
                // The platforms are bound when the form loads, not in the constructor.
                U.Bind(cboSys, new BaseController().GetAllSysInfo(), "name", "id");
            };
        }
    }
}
