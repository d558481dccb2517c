using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// What the product lists of the shops (of every platform, Amazon, Pinju, QQ buy) share: the
    /// shop, state, shop category and name searched by, the grid page by page, new and edit (the
    /// product screen), pasting into another shop, and the jobs run on the chosen products.
    /// </summary>
    public abstract class ProductListBaseForm : Form
    {
        protected readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        protected readonly ComboBox cboNode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
        protected readonly ComboBox cboSort = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        protected readonly TextBox txtName = new TextBox { Width = 120 };
        protected readonly ComboBox cboTargetShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        protected readonly DataGridView grid = U.NewGrid();
        protected readonly FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        protected readonly FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
        protected readonly ProductListQuery query = new ProductListQuery();
        private readonly Label lblPage = new Label { AutoSize = true };
        /// <summary>
        /// The first entry of the shop categories; null where the screen has no category to search by.
        /// </summary>
        private ProductListForm.Item allSorts;

        protected ProductListBaseForm(string text, int width, int height, params object[] nodes)
        {
            Text = text;
            Width = width;
            Height = height;
            StartPosition = FormStartPosition.CenterParent;
            cboNode.Items.AddRange(nodes);
            cboNode.SelectedIndex = 0;
            bottom.Controls.Add(U.NewButton("新建", () => OpenDetail(0)));
            bottom.Controls.Add(U.NewButton("编辑", () => { if (U.SelectedIds(grid).Count > 0) OpenDetail(U.SelectedIds(grid)[0]); }));
            Controls.Add(grid);
            Controls.Add(bottom);
            Controls.Add(top);
            cboShop.SelectedIndexChanged += (s, e) =>
            {
                if (allSorts != null) LoadSorts();
                ShowPage(1);
            };
        }

        protected int ShopId
        {
            get { return U.SelectedId(cboShop); }
        }

        /// <summary>
        /// The screen's controller, which runs GetPrdInfo, PastProduct and the jobs on the products.
        /// </summary>
        protected abstract BaseController Controller { get; }

        /// <summary>
        /// The product screen of the shop's product itemId (0: a new one).
        /// </summary>
        protected abstract Form NewDetailForm(int shopId, int itemId);

        /// <summary>
        /// The search row: shop, state, the shop category (when allSortsText is given, the text of
        /// its first entry, whose id is allSortsId), name, 查询 and the buttons given; then, when
        /// paged, the page buttons.
        /// </summary>
        protected void AddSearchRow(bool paged, int allSortsId, string allSortsText, params Control[] buttons)
        {
            allSorts = allSortsText == null ? null : new ProductListForm.Item(allSortsId, allSortsText);
            top.Controls.Add(new Label { Text = "店铺", AutoSize = true });
            top.Controls.Add(cboShop);
            top.Controls.Add(cboNode);
            if (allSorts != null)
            {
                top.Controls.Add(new Label { Text = "分类", AutoSize = true });
                top.Controls.Add(cboSort);
            }
            top.Controls.Add(new Label { Text = "名称", AutoSize = true });
            top.Controls.Add(txtName);
            top.Controls.Add(U.NewButton("查询", () => ShowPage(1)));
            top.Controls.AddRange(buttons);
            if (!paged) return;
            top.Controls.Add(U.NewButton("上一页", () => ShowPage(query.PageIndex - 1)));
            top.Controls.Add(lblPage);
            top.Controls.Add(U.NewButton("下一页", () => ShowPage(query.PageIndex + 1)));
        }

        /// <summary>
        /// 粘贴到, the target shop, the check box (paste as templates) when given, and 粘贴, on the
        /// bottom row.
        /// </summary>
        protected void AddPasteButtons(CheckBox asTemplate)
        {
            bottom.Controls.Add(new Label { Text = "粘贴到", AutoSize = true });
            bottom.Controls.Add(cboTargetShop);
            if (asTemplate != null) bottom.Controls.Add(asTemplate);
            bottom.Controls.Add(U.NewButton("粘贴", () => Paste(asTemplate != null && asTemplate.Checked)));
        }

        private void LoadSorts()
        {
            cboSort.Items.Clear();
            cboSort.Items.Add(allSorts);
            cboSort.Items.AddRange(U.Items(Controller.GetShopSortDt(ShopId), "sortName"));
            cboSort.SelectedIndex = 0;
        }

        protected void ShowPage(int pageIndex)
        {
            if (ShopId == 0) return;
            query.ShopId = ShopId;
            query.NodeState = (NodeProductStateEnum)cboNode.SelectedIndex;
            query.ShopSortId = Math.Max(0, U.SelectedId(cboSort));
            query.Name = txtName.Text.Trim();
            query.PageIndex = Math.Max(1, query.PageCount > 0 ? Math.Min(pageIndex, query.PageCount) : pageIndex);
            NetShop.Common.ExcResult r = U.Run(this, Controller, "GetPrdInfo", "查询商品", query);
            if (r == null) return;
            grid.DataSource = r.ResultList[0];
            lblPage.Text = "第" + query.PageIndex + "/" + query.PageCount + "页 共" + query.TotalCount + "个";
        }

        /// <summary>
        /// Runs a job that gives the number of products it failed on, then shows the page again.
        /// </summary>
        protected void RunJob(string code, string name, params object[] args)
        {
            U.RunCounted(this, Controller, code, name, args);
            ShowPage(query.PageIndex);
        }

        /// <summary>
        /// Runs a job on the chosen products (their ids first, then the arguments given).
        /// </summary>
        protected void RunOnSelected(string code, string name, params object[] more)
        {
            List<int> ids = U.SelectedIds(grid);
            if (ids.Count == 0) return;
            RunJob(code, name, new object[] { ids }.Concat(more).ToArray());
        }

        private void Paste(bool asTemplate)
        {
            List<ProductCopyInfoDTO> list = U.SelectedIds(grid).Select(id => new ProductCopyInfoDTO { SpItemId = id }).ToList();
            if (list.Count == 0 || cboTargetShop.SelectedItem == null) return;
            RunJob("PastProduct", "粘贴商品", list, U.SelectedId(cboTargetShop), false, asTemplate);
        }

        private void OpenDetail(int itemId)
        {
            if (ShopId == 0) return;
            using (Form f = NewDetailForm(ShopId, itemId))
            {
                if (f.ShowDialog(this) == DialogResult.OK) ShowPage(query.PageIndex);
            }
        }

        /// <summary>
        /// Opens a screen on the chosen products, then shows the page again.
        /// </summary>
        protected void OpenOnSelected(Func<List<int>, Form> open)
        {
            List<int> ids = U.SelectedIds(grid);
            if (ids.Count == 0) return;
            using (Form f = open(ids))
            {
                f.ShowDialog(this);
            }
            ShowPage(query.PageIndex);
        }
    }
}
