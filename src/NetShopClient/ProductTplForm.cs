using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;

namespace NetShop.Client.View
{
    /// <summary>
    /// The product templates of the user's shops: search, change and delete.
    /// </summary>
    public class ProductTplForm : Form
    {
        private readonly ProductTplController controller = new ProductTplController();
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly TextBox txtName = new TextBox { Width = 160 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };

        public ProductTplForm()
        {
            Text = "商品模板";
            Width = 800;
            Height = 500;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(new Label { Text = "店铺", AutoSize = true });
            top.Controls.Add(cboShop);
            top.Controls.Add(new Label { Text = "模板名称", AutoSize = true });
            top.Controls.Add(txtName);
            Button btnSearch = new Button { Text = "查询", AutoSize = true };
            Button btnEdit = new Button { Text = "编辑", AutoSize = true };
            Button btnDelete = new Button { Text = "删除", AutoSize = true };
            btnSearch.Click += (s, e) => Search();
            btnEdit.Click += (s, e) => Edit();
            btnDelete.Click += (s, e) => Delete();
            top.Controls.Add(btnSearch);
            top.Controls.Add(btnEdit);
            top.Controls.Add(btnDelete);
            Controls.Add(grid);
            Controls.Add(top);
            Load += (s, e) =>
            {
                cboShop.Items.Add(new ProductListForm.Item(0, "全部"));
                foreach (Entity shop in controller.GetShopListContainsLocalShop())
                {
                    cboShop.Items.Add(new ProductListForm.Item(shop.GetInt("id"), shop.GetString("name")));
                }
                cboShop.SelectedIndex = 0;
                Search();
            };
        }

        private NetShop.Common.ExcResult Run(string code, string name, object arg)
        {
            controller.ExcCode = code;
            controller.ExcName = name;
            controller.ExcText = "正在" + name + "...";
            NetShop.Common.ExcResult r = ProgressForm.Run(this, controller, new object[] { arg });
            if (!r.ExcSuc) MessageBox.Show(this, name + "失败：" + r.Ex.Message, Text);
            return r;
        }

        private void Search()
        {
            ProductTplListDTO dto = new ProductTplListDTO { ShopId = ((ProductListForm.Item)cboShop.SelectedItem).Id, TplName = txtName.Text.Trim() };
            NetShop.Common.ExcResult r = Run("GetBindingGrid", "查询模板", dto);
            if (r.ExcSuc) grid.DataSource = (DataTable)r.ResultList[0];
        }

        private List<int> SelectedIds()
        {
            return grid.SelectedRows.Cast<DataGridViewRow>().Select(r => DataConvert.ToInt(r.Cells["id"].Value)).ToList();
        }

        private void Edit()
        {
            if (grid.CurrentRow == null) return;
            int id = DataConvert.ToInt(grid.CurrentRow.Cells["id"].Value);
            using (ProductDetailForm f = new ProductDetailForm(DataConvert.ToInt(grid.CurrentRow.Cells["shopId"].Value), id, true))
            {
                if (f.ShowDialog(this) == DialogResult.OK) Search();
            }
        }

        private void Delete()
        {
            List<int> ids = SelectedIds();
            if (ids.Count == 0) return;
            NetShop.Common.ExcResult r = Run("DelTmp", "删除模板", ids);
            if (r.ExcSuc && DataConvert.ToInt(r.ResultList[0]) > 0) MessageBox.Show(this, "有" + r.ResultList[0] + "个模板删除失败", Text);
            Search();
        }
    }
}
