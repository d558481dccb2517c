/*
 * Lists the shops from SelectShopAndTmpController in a read-only grid, filled on Load rather than
 * in the constructor. The form closes with DialogResult.OK when confirmed.
 */
using System.Windows.Forms;
using NetShop.Client.Controller;

namespace NetShop.Client.View
{
    /// <summary>
    /// The user's shops to choose from.
    /// </summary>
    public class SelectShopAndTmpForm : Form
    {
        public SelectShopAndTmpForm()
        {
            SelectShopAndTmpController controller = new SelectShopAndTmpController();
            Text = "选择店铺";
            Width = 500;
            Height = 360;
            StartPosition = FormStartPosition.CenterParent;
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
            // Because the button sets DialogResult, clicking it closes the dialog; AcceptButton
            // makes Enter do the same.
            Button btnOk = new Button { Text = "确定", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(grid);
            Controls.Add(btnOk);
            AcceptButton = btnOk;
            Load += (s, e) => grid.DataSource = controller.GetAllShopInfo();
        }
    }
}
