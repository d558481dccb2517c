/*
 * Lets the user pick a shop and lists that shop's categories, rebinding the grid whenever the
 * chosen shop changes.
 */
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The categories of one of the user's shops.
    /// </summary>
    public class ChooseShopSortForm : Form
    {
        public ChooseShopSortForm()
        {
            ChooseShopSortController controller = new ChooseShopSortController();
            Text = "店铺分类";
            Width = 500;
            Height = 400;
            StartPosition = FormStartPosition.CenterParent;
            ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            Controls.Add(grid);
            Controls.Add(cboShop);
            // The shop id is converted from the selected value, and the grid is rebound on each
            // change.
            cboShop.SelectedIndexChanged += (s, e) => grid.DataSource = controller.GetShopSortDt(DataConvert.ToInt(cboShop.SelectedValue));
            Load += (s, e) =>
            {
                // The shop list comes from the controller when the form loads.
                U.Bind(cboShop, controller.GetAllShopInfoContainsLocalShop(), "name", "id");
            };
        }
    }
}
