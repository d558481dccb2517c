using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The products of an Amazon shop, each variation with its parent: make, change, delete,
    /// restore, paste into another shop, save as templates, check their pictures on Amazon and take
    /// their ASINs from Amazon.
    /// </summary>
    public class AmazonProductListForm : Form
    {
        private readonly AmazonProductListController controller = new AmazonProductListController();
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        private readonly ComboBox cboNode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
        private readonly TextBox txtName = new TextBox { Width = 120 };
        private readonly ComboBox cboTargetShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        private readonly DataGridView grid = U.NewGrid();
        private readonly Label lblPage = new Label { AutoSize = true };
        private readonly ProductListQuery query = new ProductListQuery();

        public AmazonProductListForm()
        {
            Text = "亚马逊商品";
            Width = 1100;
            Height = 620;
            StartPosition = FormStartPosition.CenterParent;
            cboNode.Items.AddRange(new object[] { "全部", "出售中", "仓库中", "回收站", "已发布" });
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
            bottom.Controls.Add(U.NewButton("新建", () => OpenDetail(0)));
            bottom.Controls.Add(U.NewButton("编辑", () => { if (U.SelectedIds(grid).Count > 0) OpenDetail(U.SelectedIds(grid)[0]); }));
            bottom.Controls.Add(U.NewButton("删除", Delete));
            bottom.Controls.Add(U.NewButton("还原", () => RunOnSelected("RecItemList", "还原")));
            bottom.Controls.Add(U.NewButton("存为模板", SaveAsTemplate));
            bottom.Controls.Add(new Label { Text = "粘贴到", AutoSize = true });
            bottom.Controls.Add(cboTargetShop);
            bottom.Controls.Add(U.NewButton("粘贴", Paste));
            bottom.Controls.Add(U.NewButton("检查图片", CheckPictures));
            bottom.Controls.Add(U.NewButton("更新ASIN", UpdateAsin));
            Controls.Add(grid);
            Controls.Add(bottom);
            Controls.Add(top);
            cboShop.SelectedIndexChanged += (s, e) => ShowPage(1);
            Load += (s, e) => U.LoadShops(controller, 5, cboShop, cboTargetShop);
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

        private void Delete()
        {
            NodeProductStateEnum node = (NodeProductStateEnum)cboNode.SelectedIndex;
            RunOnSelected("DelItemInfo", node == NodeProductStateEnum.PublishedList ? "从亚马逊删除" : "删除", "0", node);
        }

        private void SaveAsTemplate()
        {
            List<int> ids = U.SelectedIds(grid);
            if (ids.Count == 0) return;
            NetShop.Common.ExcResult r = U.Run(this, controller, "SaveAsProduct", "存为模板", ids, ShopId);
            if (r == null) return;
            Exception ex = r.ResultList.Count > 0 ? r.ResultList[0] as Exception : null;
            MessageBox.Show(this, ex == null ? "已存为模板" : "存为模板失败：" + ex.Message, Text);
        }

        private void Paste()
        {
            List<ProductCopyInfoDTO> list = U.SelectedIds(grid).Select(id => new ProductCopyInfoDTO { SpItemId = id }).ToList();
            if (list.Count == 0 || cboTargetShop.SelectedItem == null) return;
            U.RunCounted(this, controller, "PastProduct", "粘贴商品", list, U.SelectedId(cboTargetShop), false, false);
            ShowPage(query.PageIndex);
        }

        /// <summary>
        /// Asks Amazon for the pictures of the chosen products' ASINs (ten to a call) and keeps them.
        /// </summary>
        private void CheckPictures()
        {
            Dictionary<string, int> asins = new Dictionary<string, int>();
            foreach (DataGridViewRow row in grid.SelectedRows)
            {
                string asin = DataConvert.ToString(row.Cells["asin"].Value);
                if (asin.Length > 0) asins[asin] = DataConvert.ToInt(row.Cells["id"].Value);
            }
            if (asins.Count == 0)
            {
                MessageBox.Show(this, "所选商品都还没有ASIN", Text);
                return;
            }
            List<List<string>> groups = asins.Keys.Select((a, i) => new { a, i }).GroupBy(x => x.i / 10).Select(g => g.Select(x => x.a).ToList()).ToList();
            NetShop.Common.ExcResult r = U.Run(this, controller, "CheckPicOfAmazon", "检查图片", groups, ShopId);
            if (r == null) return;
            Dictionary<string, string> urls = (Dictionary<string, string>)r.ResultList[0];
            foreach (KeyValuePair<string, string> pair in urls)
            {
                controller.SaveSpPic(asins[pair.Key], pair.Value);
            }
            string missing = string.Join(",", asins.Keys.Where(a => !urls.ContainsKey(a) || urls[a] == ""));
            MessageBox.Show(this, missing.Length == 0 ? "所选商品在亚马逊上都有图片" : "以下ASIN在亚马逊上没有图片：" + missing, Text);
        }

        private void UpdateAsin()
        {
            if (ShopId == 0) return;
            NetShop.Common.ExcResult r = U.Run(this, controller, "UpdateASIN", "更新ASIN", controller.GetEntSpItemList(ShopId), ShopId);
            if (r == null) return;
            Dictionary<string, string> asins = (Dictionary<string, string>)r.ResultList[0];
            controller.UpdataASIN(asins, ShopId);
            MessageBox.Show(this, "已更新" + asins.Count + "个商品的ASIN", Text);
            ShowPage(query.PageIndex);
        }

        private void OpenDetail(int itemId)
        {
            if (ShopId == 0) return;
            using (AmazonProductDetailForm f = new AmazonProductDetailForm(ShopId, itemId, false))
            {
                if (f.ShowDialog(this) == DialogResult.OK) ShowPage(query.PageIndex);
            }
        }
    }
}
