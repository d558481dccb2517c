using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// What the product template screens (of every platform, Amazon, Pinju) share: search the
    /// templates by shop and name, change one in the product screen, delete the chosen ones.
    /// </summary>
    public abstract class ProductTplBaseForm : Form
    {
        protected readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly TextBox txtName = new TextBox { Width = 160 };
        private readonly DataGridView grid = U.NewGrid();

        protected ProductTplBaseForm(string text)
        {
            Text = text;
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
        }

        /// <summary>
        /// The screen's controller, which runs GetBindingGrid.
        /// </summary>
        protected abstract BaseController Controller { get; }

        /// <summary>
        /// The product screen of the shop's template itemId.
        /// </summary>
        protected abstract Form NewDetailForm(int shopId, int itemId);

        /// <summary>
        /// Deletes the templates.
        /// </summary>
        protected abstract void DeleteTemplates(List<int> ids);

        /// <summary>
        /// 全部 and the shops, the first chosen, then the search.
        /// </summary>
        protected void ShowShops(IEnumerable<DataUtil.Entity> shops)
        {
            cboShop.Items.Add(new ProductListForm.Item(0, "全部"));
            U.AddShops(shops, cboShop);
            cboShop.SelectedIndex = 0;
            Search();
        }

        protected void Search()
        {
            if (cboShop.SelectedItem == null) return;
            ProductTplListDTO dto = new ProductTplListDTO { ShopId = U.SelectedId(cboShop), TplName = txtName.Text.Trim() };
            NetShop.Common.ExcResult r = U.Run(this, Controller, "GetBindingGrid", "查询模板", dto);
            if (r != null) grid.DataSource = (DataTable)r.ResultList[0];
        }

        private void Edit()
        {
            if (grid.CurrentRow == null) return;
            using (Form f = NewDetailForm(DataConvert.ToInt(grid.CurrentRow.Cells["shopId"].Value), DataConvert.ToInt(grid.CurrentRow.Cells["id"].Value)))
            {
                if (f.ShowDialog(this) == DialogResult.OK) Search();
            }
        }

        private void Delete()
        {
            List<int> ids = U.SelectedIds(grid);
            if (ids.Count == 0) return;
            DeleteTemplates(ids);
            Search();
        }
    }
}
