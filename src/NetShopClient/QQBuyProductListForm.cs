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
    /// The products of a QQ buy shop, each with the head of its group: make, change, put on sale or
    /// into stock, delete (an uploaded group also on QQ buy), restore, and edit the chosen ones in a
    /// batch.
    /// </summary>
    public class QQBuyProductListForm : Form
    {
        private readonly QQBuyProductListController controller = new QQBuyProductListController();
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        private readonly ComboBox cboNode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
        private readonly TextBox txtName = new TextBox { Width = 120 };
        private readonly DataGridView grid = U.NewGrid();
        private readonly Label lblPage = new Label { AutoSize = true };
        private readonly ProductListQuery query = new ProductListQuery();

        public QQBuyProductListForm()
        {
            Text = "QQ网购商品";
            Width = 1000;
            Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            cboNode.Items.AddRange(new object[] { "全部", "出售中", "仓库中", "回收站", "已上传" });
            cboNode.SelectedIndex = 0;
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(new Label { Text = "店铺", AutoSize = true });
            top.Controls.Add(cboShop);
            top.Controls.Add(cboNode);
            top.Controls.Add(new Label { Text = "名称", AutoSize = true });
            top.Controls.Add(txtName);
            top.Controls.Add(U.NewButton("查询", () => ShowPage(1)));
            top.Controls.Add(U.NewButton("上一页", () => ShowPage(query.PageIndex - 1)));
            top.Controls.Add(lblPage);
            top.Controls.Add(U.NewButton("下一页", () => ShowPage(query.PageIndex + 1)));
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.Add(U.NewButton("新建", () => OpenInfo(0)));
            bottom.Controls.Add(U.NewButton("编辑", () => { if (U.SelectedIds(grid).Count > 0) OpenInfo(U.SelectedIds(grid)[0]); }));
            bottom.Controls.Add(U.NewButton("上架", () => RunOnSelected("EnlistItem", "上架", ListOperationEnum.OnSale)));
            bottom.Controls.Add(U.NewButton("下架", () => RunOnSelected("EnlistItem", "下架", ListOperationEnum.InStock)));
            bottom.Controls.Add(U.NewButton("删除", () => RunOnSelected("DelItemInfo", "删除", "0", (NodeProductStateEnum)cboNode.SelectedIndex)));
            bottom.Controls.Add(U.NewButton("还原", () => RunOnSelected("RecItemList", "还原")));
            bottom.Controls.Add(U.NewButton("批量编辑", BatchEdit));
            Controls.Add(grid);
            Controls.Add(bottom);
            Controls.Add(top);
            cboShop.SelectedIndexChanged += (s, e) => ShowPage(1);
            Load += (s, e) => U.LoadShops(controller, 8, cboShop);
        }

        private int ShopId
        {
            get { return U.SelectedId(cboShop); }
        }

        private void ShowPage(int pageIndex)
        {
            if (ShopId == 0) return;
            query.ShopId = ShopId;
            query.NodeState = (NodeProductStateEnum)cboNode.SelectedIndex;
            query.Name = txtName.Text.Trim();
            query.PageIndex = Math.Max(1, query.PageCount > 0 ? Math.Min(pageIndex, query.PageCount) : pageIndex);
            NetShop.Common.ExcResult r = U.Run(this, controller, "GetPrdInfo", "查询商品", query);
            if (r == null) return;
            grid.DataSource = r.ResultList[0];
            lblPage.Text = "第" + query.PageIndex + "/" + query.PageCount + "页 共" + query.TotalCount + "个";
        }

        private void RunOnSelected(string code, string name, params object[] more)
        {
            List<int> ids = U.SelectedIds(grid);
            if (ids.Count == 0) return;
            U.RunCounted(this, controller, code, name, new object[] { ids }.Concat(more).ToArray());
            ShowPage(query.PageIndex);
        }

        private void BatchEdit()
        {
            List<int> ids = U.SelectedIds(grid);
            if (ids.Count == 0) return;
            using (QQBatchEditForm f = new QQBatchEditForm(ShopId, ids))
            {
                f.ShowDialog(this);
            }
            ShowPage(query.PageIndex);
        }

        private void OpenInfo(int itemId)
        {
            if (ShopId == 0) return;
            using (QQBuyProductInfoForm f = new QQBuyProductInfoForm(ShopId, itemId))
            {
                if (f.ShowDialog(this) == DialogResult.OK) ShowPage(query.PageIndex);
            }
        }
    }
}
