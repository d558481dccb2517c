/*
 * Lists the shops whose products a chosen .sdf data file holds. ChooseFile asks the controller for
 * the shop ids in the file, then looks up each id among the local shops to show its name next to
 * it.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using DataUtil;
using NetShop.Client.Controller;

namespace NetShop.Client.View
{
    /// <summary>
    /// The shops whose products a package's database file holds.
    /// </summary>
    public class PackageShopsForm : Form
    {
        private readonly ImportExportController controller = new ImportExportController();
        private readonly TextBox txtFile = new TextBox { Width = 360 };
        private readonly ListBox lstShops = new ListBox { Dock = DockStyle.Fill };

        public PackageShopsForm()
        {
            Text = "数据包店铺";
            Width = 520;
            Height = 360;
            StartPosition = FormStartPosition.CenterParent;
            Button btnFile = new Button { Text = "浏览...", AutoSize = true };
            btnFile.Click += (s, e) => ChooseFile();
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "数据文件", AutoSize = true }, txtFile, btnFile });
            Controls.Add(lstShops);
            Controls.Add(top);
        }

        private void ChooseFile()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "数据文件|*.sdf" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                txtFile.Text = dialog.FileName;
            }
            // The list is cleared only after a file is picked, so cancelling the dialog keeps the
            // previous result.
            lstShops.Items.Clear();
            IList<int> shops = controller.OnFindShopsInSDFFile(txtFile.Text);
            // A null list means the file could not be read; an empty list just leaves the box
            // empty.
            if (shops == null)
            {
                MessageBox.Show(this, "无法读取数据文件", Text);
                return;
            }
            foreach (int shopId in shops)
            {
                Entity shop = controller.GetShopEntityByShopId(shopId);
                // An id with no local shop entity is still listed, with an empty name after it.
                lstShops.Items.Add(shopId + " " + (shop == null ? "" : shop.GetString("name")));
            }
        }
    }
}
