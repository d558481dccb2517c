using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The products of a Pinju shop: make, change, put on sale or into stock, delete (with the
    /// pictures of their descriptions in the picture space), restore and purge, set shop categories,
    /// paste into a shop, change the description and open the product's page.
    /// </summary>
    public class PinjuProductListForm : Form
    {
        private readonly PinjuProductListController controller = new PinjuProductListController();
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        private readonly ComboBox cboNode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
        private readonly ComboBox cboSort = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly TextBox txtName = new TextBox { Width = 120 };
        private readonly ComboBox cboTargetShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        private readonly CheckBox chkPasteAsTpl = new CheckBox { Text = "粘贴为模板", AutoSize = true };
        private readonly CheckBox chkDeletePic = new CheckBox { Text = "同时删除图片空间的图片", AutoSize = true };
        private readonly DataGridView grid = U.NewGrid();
        private readonly ProductListQuery query = new ProductListQuery();

        public PinjuProductListForm()
        {
            Text = "品聚商品";
            Width = 1100;
            Height = 620;
            StartPosition = FormStartPosition.CenterParent;
            cboNode.Items.AddRange(new object[] { "全部", "出售中", "仓库中", "已删除" });
            cboNode.SelectedIndex = 0;
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(new Label { Text = "店铺", AutoSize = true });
            top.Controls.Add(cboShop);
            top.Controls.Add(cboNode);
            top.Controls.Add(new Label { Text = "分类", AutoSize = true });
            top.Controls.Add(cboSort);
            top.Controls.Add(new Label { Text = "名称", AutoSize = true });
            top.Controls.Add(txtName);
            top.Controls.Add(U.NewButton("查询", ShowList));
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.Add(U.NewButton("新建", () => OpenDetail(0)));
            bottom.Controls.Add(U.NewButton("编辑", () => { if (U.SelectedIds(grid).Count > 0) OpenDetail(U.SelectedIds(grid)[0]); }));
            bottom.Controls.Add(U.NewButton("上架", () => RunOnSelected("EnlistItem", "上架", ListOperationEnum.OnSale)));
            bottom.Controls.Add(U.NewButton("下架", () => RunOnSelected("EnlistItem", "下架", ListOperationEnum.InStock)));
            bottom.Controls.Add(U.NewButton("删除", Delete));
            bottom.Controls.Add(chkDeletePic);
            bottom.Controls.Add(U.NewButton("还原", () => RunOnSelected("RecItemList", "还原")));
            bottom.Controls.Add(U.NewButton("清空已删除", () => { U.RunCounted(this, controller, "DelItemListOver", "彻底删除", ShopId, chkDeletePic.Checked); ShowList(); }));
            bottom.Controls.Add(U.NewButton("设为所选分类", SaveSort));
            bottom.Controls.Add(new Label { Text = "粘贴到", AutoSize = true });
            bottom.Controls.Add(cboTargetShop);
            bottom.Controls.Add(chkPasteAsTpl);
            bottom.Controls.Add(U.NewButton("粘贴", Paste));
            bottom.Controls.Add(U.NewButton("修改描述", EditContent));
            bottom.Controls.Add(U.NewButton("商品网页", ShowUrl));
            Controls.Add(grid);
            Controls.Add(bottom);
            Controls.Add(top);
            cboShop.SelectedIndexChanged += (s, e) => { LoadSorts(); ShowList(); };
            Load += (s, e) => U.LoadShops(controller, 6, cboShop, cboTargetShop);
        }

        private int ShopId
        {
            get { return U.SelectedId(cboShop); }
        }

        private void LoadSorts()
        {
            cboSort.Items.Clear();
            cboSort.Items.Add(new ProductListForm.Item(-1, "(无分类)"));
            foreach (DataRow row in controller.GetShopSortDt(ShopId).Rows)
            {
                cboSort.Items.Add(new ProductListForm.Item(DataConvert.ToInt(row["id"]), DataConvert.ToString(row["sortName"])));
            }
            cboSort.SelectedIndex = 0;
        }

        private void ShowList()
        {
            if (ShopId == 0) return;
            query.ShopId = ShopId;
            query.NodeState = (NodeProductStateEnum)cboNode.SelectedIndex;
            query.ShopSortId = Math.Max(0, U.SelectedId(cboSort));
            query.Name = txtName.Text.Trim();
            query.PageSize = 1000;
            NetShop.Common.ExcResult r = U.Run(this, controller, "GetPrdInfo", "查询商品", query);
            if (r != null) grid.DataSource = r.ResultList[0];
        }

        private void RunOnSelected(string code, string name, params object[] more)
        {
            List<int> ids = U.SelectedIds(grid);
            if (ids.Count == 0) return;
            U.RunCounted(this, controller, code, name, new object[] { ids }.Concat(more).ToArray());
            ShowList();
        }

        private void Delete()
        {
            NodeProductStateEnum node = (NodeProductStateEnum)cboNode.SelectedIndex;
            RunOnSelected("DelItemInfo", node == NodeProductStateEnum.已删除 ? "彻底删除" : "删除", "0", node, chkDeletePic.Checked);
        }

        private void SaveSort()
        {
            List<int> ids = U.SelectedIds(grid);
            if (ids.Count == 0) return;
            ProductListForm.Item sort = (ProductListForm.Item)cboSort.SelectedItem;
            U.RunCounted(this, controller, "SaveItemSort", "保存分类", "replace", ids, ShopId, new Dictionary<int, string> { { sort.Id, sort.Name } });
            ShowList();
        }

        private void Paste()
        {
            List<ProductCopyInfoDTO> list = U.SelectedIds(grid).Select(id => new ProductCopyInfoDTO { SpItemId = id }).ToList();
            if (list.Count == 0 || cboTargetShop.SelectedItem == null) return;
            U.RunCounted(this, controller, "PastProduct", "粘贴商品", list, U.SelectedId(cboTargetShop), false, chkPasteAsTpl.Checked);
            ShowList();
        }

        private void EditContent()
        {
            List<int> ids = U.SelectedIds(grid);
            if (ids.Count == 0) return;
            using (Form f = new Form { Text = "修改描述", Width = 500, Height = 360, StartPosition = FormStartPosition.CenterParent })
            {
                TextBox txt = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, Text = new ProductBaseController().GetContent(false, ids[0]) };
                Button ok = new Button { Text = "保存", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                f.Controls.Add(txt);
                f.Controls.Add(ok);
                if (f.ShowDialog(this) == DialogResult.OK && !controller.SaveItemContent(ids[0], txt.Text))
                {
                    MessageBox.Show(this, "保存描述失败", Text);
                }
            }
        }

        private void ShowUrl()
        {
            List<int> ids = U.SelectedIds(grid);
            if (ids.Count == 0) return;
            Entity item = controller.GetSelectedPrdInfo(ids, 6)[ids[0]];
            string url = item.GetString("url");
            MessageBox.Show(this, url.Length == 0 ? "商品还没有上传到品聚" : url, Text);
        }

        private void OpenDetail(int itemId)
        {
            if (ShopId == 0) return;
            using (PinjuProductDetailForm f = new PinjuProductDetailForm(ShopId, itemId, false))
            {
                if (f.ShowDialog(this) == DialogResult.OK) ShowList();
            }
        }
    }
}
