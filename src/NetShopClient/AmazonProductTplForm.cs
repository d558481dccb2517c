using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The product templates of the user's Amazon shops: search, change and delete.
    /// </summary>
    public class AmazonProductTplForm : Form
    {
        private readonly AmazonProductTplController controller = new AmazonProductTplController();
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly TextBox txtName = new TextBox { Width = 160 };
        private readonly DataGridView grid = U.NewGrid();

        public AmazonProductTplForm()
        {
            Text = "亚马逊商品模板";
            Width = 800;
            Height = 500;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(new Label { Text = "店铺", AutoSize = true });
            top.Controls.Add(cboShop);
            top.Controls.Add(new Label { Text = "模板名称", AutoSize = true });
            top.Controls.Add(txtName);
            top.Controls.Add(U.NewButton("查询", Search));
            top.Controls.Add(U.NewButton("编辑", Edit));
            top.Controls.Add(U.NewButton("删除", Delete));
            Controls.Add(grid);
            Controls.Add(top);
            Load += (s, e) =>
            {
                cboShop.Items.Add(new ProductListForm.Item(0, "全部"));
                U.LoadShops(controller, 5, cboShop);
                cboShop.SelectedIndex = 0;
                Search();
            };
        }

        private void Search()
        {
            ProductTplListDTO dto = new ProductTplListDTO { ShopId = U.SelectedId(cboShop), TplName = txtName.Text.Trim() };
            NetShop.Common.ExcResult r = U.Run(this, controller, "GetBindingGrid", "查询模板", dto);
            if (r != null) grid.DataSource = (DataTable)r.ResultList[0];
        }

        private void Edit()
        {
            if (grid.CurrentRow == null) return;
            using (AmazonProductDetailForm f = new AmazonProductDetailForm(DataConvert.ToInt(grid.CurrentRow.Cells["shopId"].Value), DataConvert.ToInt(grid.CurrentRow.Cells["id"].Value), true))
            {
                if (f.ShowDialog(this) == DialogResult.OK) Search();
            }
        }

        private void Delete()
        {
            List<int> ids = U.SelectedIds(grid);
            if (ids.Count == 0) return;
            System.Exception ex = controller.DelTmp(string.Join(",", ids));
            if (ex != null) MessageBox.Show(this, "删除模板失败：" + ex.Message, Text);
            Search();
        }
    }
}
