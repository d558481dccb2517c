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
using NetShopClientPresenter;

namespace NetShop.Client.View
{
    /// <summary>
    /// The products of a shop, page by page: make, change, rename, delete to the recycle bin,
    /// restore and purge, put on sale or into stock, set shop categories, paste into another shop,
    /// save as templates, and bring the category properties up to date.
    /// </summary>
    public class ProductListForm : Form
    {
        private readonly ProductListController controller = new ProductListController();
        private readonly ProductListPresenter presenter = new ProductListPresenter();
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        private readonly ComboBox cboNode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
        private readonly ComboBox cboSort = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly TextBox txtName = new TextBox { Width = 120 };
        private readonly ComboBox cboTargetShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        private readonly CheckBox chkDeleteOnline = new CheckBox { Text = "同时删除网上商品", AutoSize = true };
        private readonly CheckBox chkDeletePic = new CheckBox { Text = "同时删除图片空间的图片", AutoSize = true };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private readonly Label lblPage = new Label { AutoSize = true };
        private readonly ProductListQuery query = new ProductListQuery();

        public ProductListForm()
        {
            Text = "商品列表";
            Width = 1100;
            Height = 620;
            StartPosition = FormStartPosition.CenterParent;
            cboNode.Items.AddRange(new object[] { "全部", "出售中", "仓库中", "回收站" });
            cboNode.SelectedIndex = 0;

            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(new Label { Text = "店铺", AutoSize = true });
            top.Controls.Add(cboShop);
            top.Controls.Add(cboNode);
            top.Controls.Add(new Label { Text = "分类", AutoSize = true });
            top.Controls.Add(cboSort);
            top.Controls.Add(new Label { Text = "名称", AutoSize = true });
            top.Controls.Add(txtName);
            top.Controls.Add(NewButton("查询", () => ShowPage(1)));
            top.Controls.Add(NewButton("筛选", ChooseByFilter));
            top.Controls.Add(NewButton("上一页", () => ShowPage(query.PageIndex - 1)));
            top.Controls.Add(lblPage);
            top.Controls.Add(NewButton("下一页", () => ShowPage(query.PageIndex + 1)));

            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.Add(NewButton("新建", () => OpenDetail(0)));
            bottom.Controls.Add(NewButton("编辑", () => { if (SelectedIds().Count > 0) OpenDetail(SelectedIds()[0]); }));
            bottom.Controls.Add(NewButton("改名/编码", ChangeName));
            bottom.Controls.Add(NewButton("上架", () => RunOnSelected("EnlistItem", "上架", ListOperationEnum.OnSale)));
            bottom.Controls.Add(NewButton("下架", () => RunOnSelected("EnlistItem", "下架", ListOperationEnum.InStock)));
            bottom.Controls.Add(NewButton("删除", Delete));
            bottom.Controls.Add(chkDeleteOnline);
            bottom.Controls.Add(chkDeletePic);
            bottom.Controls.Add(NewButton("还原", () => RunOnSelected("RecItemList", "还原")));
            bottom.Controls.Add(NewButton("清空回收站", () => RunJob("DelItemListOver", "清空回收站", ShopId, chkDeletePic.Checked)));
            bottom.Controls.Add(NewButton("加入所选分类", () => SaveSort("add")));
            bottom.Controls.Add(NewButton("改为所选分类", () => SaveSort("replace")));
            bottom.Controls.Add(NewButton("存为模板", SaveAsTemplate));
            bottom.Controls.Add(new Label { Text = "粘贴到", AutoSize = true });
            bottom.Controls.Add(cboTargetShop);
            bottom.Controls.Add(NewButton("粘贴", Paste));
            bottom.Controls.Add(NewButton("更新类目属性", UpdateStaleProperties));
            // UpdateProperty hands its argument to PropertyAndValueUpdater.ReDownProperty, which takes a category id.
            bottom.Controls.Add(NewButton("重新下载类目属性", () => RunJob("UpdateProperty", "重新下载类目属性", SelectedSortId())));
            bottom.Controls.Add(NewButton("批量编辑", () => OpenOnSelected((ids, sysId) => new BatchEditForm(ids, ShopId, sysId))));
            bottom.Controls.Add(NewButton("批量修改描述", () => OpenOnSelected((ids, sysId) => new EditDescriptionForm(ids, sysId))));
            bottom.Controls.Add(NewButton("图片搬家", () => OpenOnSelected((ids, sysId) => new PhotoMoveForm(ids, ShopId))));

            Controls.Add(grid);
            Controls.Add(bottom);
            Controls.Add(top);
            cboShop.SelectedIndexChanged += (s, e) => { LoadSorts(); ShowPage(1); };
            Load += (s, e) => LoadShops();
        }

        private static Button NewButton(string text, Action click)
        {
            Button b = new Button { Text = text, AutoSize = true };
            b.Click += (s, e) => click();
            return b;
        }

        private int ShopId
        {
            get { return cboShop.SelectedItem == null ? 0 : ((Item)cboShop.SelectedItem).Id; }
        }

        private void LoadShops()
        {
            foreach (Entity shop in controller.GetShopListContainsLocalShop())
            {
                Item item = new Item(shop.GetInt("id"), shop.GetString("name"));
                cboShop.Items.Add(item);
                cboTargetShop.Items.Add(item);
            }
            if (cboShop.Items.Count > 0) cboShop.SelectedIndex = 0;
        }

        private void LoadSorts()
        {
            cboSort.Items.Clear();
            cboSort.Items.Add(new Item(0, "全部"));
            foreach (DataRow row in controller.GetShopSortDt(ShopId).Rows)
            {
                cboSort.Items.Add(new Item(DataConvert.ToInt(row["id"]), DataConvert.ToString(row["sortName"])));
            }
            cboSort.SelectedIndex = 0;
        }

        private void ChooseByFilter()
        {
            using (ProductFiterForm f = new ProductFiterForm())
            {
                if (f.ShowDialog(this) != DialogResult.OK) return;
                cboShop.SelectedItem = cboShop.Items.Cast<Item>().FirstOrDefault(i => i.Id == f.ShopId);
                cboSort.SelectedItem = cboSort.Items.Cast<Item>().FirstOrDefault(i => i.Id == f.SortId) ?? cboSort.Items[0];
                ShowPage(1);
            }
        }

        private void ShowPage(int pageIndex)
        {
            if (ShopId == 0) return;
            query.ShopId = ShopId;
            query.NodeState = (NodeProductStateEnum)cboNode.SelectedIndex;
            query.ShopSortId = ((Item)cboSort.SelectedItem).Id;
            query.Name = txtName.Text.Trim();
            query.PageIndex = Math.Max(1, query.PageCount > 0 ? Math.Min(pageIndex, query.PageCount) : pageIndex);
            NetShop.Common.ExcResult r = Run("GetPrdInfo", "查询商品", query);
            if (r == null) return;
            grid.DataSource = r.ResultList[0];
            lblPage.Text = "第" + query.PageIndex + "/" + query.PageCount + "页 共" + query.TotalCount + "个";
        }

        private List<int> SelectedIds()
        {
            return grid.SelectedRows.Cast<DataGridViewRow>().Select(r => DataConvert.ToInt(r.Cells["id"].Value)).OrderBy(i => i).ToList();
        }

        private int SelectedSortId()
        {
            List<int> ids = SelectedIds();
            return ids.Count == 0 ? 0 : controller.GetItem(ids[0]).GetInt("spSortId");
        }

        /// <summary>
        /// Runs a job of the controller with the progress form; null (after a message) when it failed.
        /// </summary>
        private NetShop.Common.ExcResult Run(string code, string name, params object[] args)
        {
            controller.ExcCode = code;
            controller.ExcName = name;
            controller.ExcText = "正在" + name + "...";
            NetShop.Common.ExcResult r = ProgressForm.Run(this, controller, args);
            if (!r.ExcSuc)
            {
                MessageBox.Show(this, name + "失败：" + (r.Ex == null ? "" : r.Ex.Message), Text);
                return null;
            }
            return r;
        }

        private void RunJob(string code, string name, params object[] args)
        {
            NetShop.Common.ExcResult r = Run(code, name, args);
            if (r != null && r.ResultList.Count > 0 && DataConvert.ToInt(r.ResultList[0]) > 0)
            {
                MessageBox.Show(this, "有" + r.ResultList[0] + "个商品" + name + "失败", Text);
            }
            ShowPage(query.PageIndex);
        }

        private void RunOnSelected(string code, string name, params object[] more)
        {
            List<int> ids = SelectedIds();
            if (ids.Count == 0) return;
            RunJob(code, name, new object[] { ids }.Concat(more).ToArray());
        }

        private void Delete()
        {
            NodeProductStateEnum node = (NodeProductStateEnum)cboNode.SelectedIndex;
            string name = node == NodeProductStateEnum.OnRecycleBin ? "彻底删除" : "删除";
            RunOnSelected("DelItemInfo", name, chkDeleteOnline.Checked ? "1" : "0", node, chkDeletePic.Checked);
        }

        private void SaveSort(string type)
        {
            Item sort = (Item)cboSort.SelectedItem;
            Dictionary<int, string> dic = sort.Id > 0 ? new Dictionary<int, string> { { sort.Id, sort.Name } } : new Dictionary<int, string> { { -1, "" } };
            RunOnSelected("SaveItemSort", "保存分类", type, SelectedIds(), ShopId, dic);
        }

        private void Paste()
        {
            if (cboTargetShop.SelectedItem == null) return;
            IList<ProductCopyInfoDTO> list = SelectedIds().Select(id => new ProductCopyInfoDTO { SpItemId = id }).ToList();
            if (list.Count == 0) return;
            RunJob("PastProduct", "粘贴商品", list, ((Item)cboTargetShop.SelectedItem).Id, false, false);
        }

        private void SaveAsTemplate()
        {
            List<int> ids = SelectedIds();
            if (ids.Count == 0) return;
            Entity shop = controller.GetShopEntityByShopId(ShopId);
            Exception ex = new ProductTplController().CopyProToTmp(ids, shop.GetInt("sysId"));
            MessageBox.Show(this, ex == null ? "已存为模板" : "存为模板失败：" + ex.Message, Text);
        }

        /// <summary>
        /// Downloads again the properties of the chosen product's categories that are out of date.
        /// </summary>
        private void UpdateStaleProperties()
        {
            List<int> ids = SelectedIds();
            if (ids.Count == 0) return;
            IList<EntityCustom> stale = presenter.GetSortsWhereNeedUpdateProperty(ids[0].ToString());
            if (stale.Count == 0)
            {
                MessageBox.Show(this, "类目属性已是最新", Text);
                return;
            }
            presenter.ExcCode = "update_propertyinfo";
            presenter.ExcName = "更新类目属性";
            presenter.ExcText = "正在更新类目属性...";
            ExcResult r = ProgressForm.Run(this, presenter, new object[] { stale });
            MessageBox.Show(this, r.ExcSuc ? "已更新" + stale.Count + "个类目的属性" : "更新失败：" + r.Ex.Message, Text);
        }

        private void OpenDetail(int itemId)
        {
            if (ShopId == 0) return;
            using (ProductDetailForm f = new ProductDetailForm(ShopId, itemId, false))
            {
                if (f.ShowDialog(this) == DialogResult.OK) ShowPage(query.PageIndex);
            }
        }

        /// <summary>
        /// Opens a screen on the chosen products of the shop (with the shop's platform), then shows the page again.
        /// </summary>
        private void OpenOnSelected(Func<List<int>, int, Form> open)
        {
            List<int> ids = SelectedIds();
            if (ids.Count == 0) return;
            using (Form f = open(ids, controller.GetShopEntityByShopId(ShopId).GetInt("sysId")))
            {
                f.ShowDialog(this);
            }
            ShowPage(query.PageIndex);
        }

        private void ChangeName()
        {
            List<int> ids = SelectedIds();
            if (ids.Count == 0) return;
            using (ChangeNameForm f = new ChangeNameForm(ids[0]))
            {
                f.ShowDialog(this);
            }
            ShowPage(query.PageIndex);
        }

        /// <summary>
        /// An entry of a combo box: an id and its text.
        /// </summary>
        internal class Item
        {
            public Item(int id, string name)
            {
                Id = id;
                Name = name;
            }

            public int Id { get; private set; }
            public string Name { get; private set; }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
