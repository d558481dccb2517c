/*
 * Lists the products of the user's shops, including the local shop, on the paged base screen. It
 * adds a category search that starts with 全部 (id 0), a shop and category filter dialog, and
 * buttons that pass controller job codes to RunOnSelected or RunJob, both of which show the page
 * again afterwards. The bulk edit, description and photo screens open on the chosen ids through
 * OpenOnSelected. The shop, category and state combos supply every query, so choosing the first
 * shop on load sets off the first search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.OperateUtil;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The products of a shop, page by page: make, change, rename, delete to the recycle bin,
    /// restore and purge, put on sale or into stock, set shop categories, paste into another shop,
    /// save as templates, and bring the category properties up to date.
    /// </summary>
    public class ProductListForm : ProductListBaseForm
    {
        private readonly ProductListController controller = new ProductListController();
        private readonly ProductListPresenter presenter = new ProductListPresenter();
        private readonly CheckBox chkDeleteOnline = new CheckBox { Text = "同时删除网上商品", AutoSize = true };
        private readonly CheckBox chkDeletePic = new CheckBox { Text = "同时删除图片空间的图片", AutoSize = true };

        /// <summary>
        /// The base class and Delete cast the state list's index to NodeProductStateEnum, so these
        /// four texts must stay in the enum's order.
        /// </summary>
        public ProductListForm() : base("商品列表", 1100, 620, "全部", "出售中", "仓库中", "回收站")
        {
            // Turns on paging and the category combo with entry 0 "全部". ShowPage turns that id
            // into ShopSortId 0.
            AddSearchRow(true, 0, "全部", U.NewButton("筛选", ChooseByFilter));
            // Only the first chosen id is passed to the rename screen.
            bottom.Controls.Add(U.NewButton("改名/编码", () => OpenOnSelected(ids => new ChangeNameForm(ids[0]))));
            bottom.Controls.Add(U.NewButton("上架", () => RunOnSelected("EnlistItem", "上架", ListOperationEnum.OnSale)));
            bottom.Controls.Add(U.NewButton("下架", () => RunOnSelected("EnlistItem", "下架", ListOperationEnum.InStock)));
            bottom.Controls.Add(U.NewButton("删除", Delete));
            bottom.Controls.Add(chkDeleteOnline);
            bottom.Controls.Add(chkDeletePic);
            bottom.Controls.Add(U.NewButton("还原", () => RunOnSelected("RecItemList", "还原")));
            // Acts on the whole shop's recycle bin, not on the chosen rows, and passes the picture
            // check box as a flag.
            bottom.Controls.Add(U.NewButton("清空回收站", () => RunJob("DelItemListOver", "清空回收站", ShopId, chkDeletePic.Checked)));
            bottom.Controls.Add(U.NewButton("加入所选分类", () => SaveSort("add")));
            bottom.Controls.Add(U.NewButton("改为所选分类", () => SaveSort("replace")));
            bottom.Controls.Add(U.NewButton("存为模板", SaveAsTemplate));
            // Passing null adds no template check box, so pasting here always sends asTemplate
            // false.
            AddPasteButtons(null);
            bottom.Controls.Add(U.NewButton("更新类目属性", UpdateStaleProperties));
            // UpdateProperty hands its argument to PropertyAndValueUpdater.ReDownProperty, which takes a category id.
            bottom.Controls.Add(U.NewButton("重新下载类目属性", () => RunJob("UpdateProperty", "重新下载类目属性", SelectedSortId())));
            bottom.Controls.Add(U.NewButton("批量编辑", () => OpenOnSelected(ids => new BatchEditForm(ids, ShopId, SysId))));
            bottom.Controls.Add(U.NewButton("批量修改描述", () => OpenOnSelected(ids => new EditDescriptionForm(ids, SysId))));
            bottom.Controls.Add(U.NewButton("图片搬家", () => OpenOnSelected(ids => new PhotoMoveForm(ids, ShopId))));
            Load += (s, e) =>
            {
                // The shop combo and the paste target combo are filled from the same shop list.
                U.AddShops(controller.GetShopListContainsLocalShop(), cboShop, cboTargetShop);
                // Choosing index 0 raises the base SelectedIndexChanged handler, which loads that
                // shop's categories and shows page 1. With no shops nothing is queried.
                if (cboShop.Items.Count > 0) cboShop.SelectedIndex = 0;
            };
        }

        protected override BaseController Controller
        {
            get { return controller; }
        }

        protected override Form NewDetailForm(int shopId, int itemId)
        {
            return new ProductDetailForm(shopId, itemId, false);
        }

        /// <summary>
        /// The platform of the shop shown.
        /// </summary>
        private int SysId
        {
            // Looks the shop entity up again on every read, so the value always follows the shop
            // currently chosen.
            get { return controller.GetShopEntityByShopId(ShopId).GetInt("sysId"); }
        }

        private void ChooseByFilter()
        {
            using (ProductFiterForm f = new ProductFiterForm())
            {
                if (f.ShowDialog(this) != DialogResult.OK) return;
                // A shop change here runs the base handler, which reloads cboSort for the new shop
                // before the next line searches it. If the same shop was already chosen, the
                // categories already match it.
                cboShop.SelectedItem = cboShop.Items.Cast<Item>().FirstOrDefault(i => i.Id == f.ShopId);
                // SortId 0, or an id missing from the list, falls back to entry 0, 全部. The page is
                // shown again so the chosen category takes effect.
                cboSort.SelectedItem = cboSort.Items.Cast<Item>().FirstOrDefault(i => i.Id == f.SortId) ?? cboSort.Items[0];
                ShowPage(1);
            }
        }

        private int SelectedSortId()
        {
            List<int> ids = U.SelectedIds(grid);
            // Reads spSortId from the first chosen product only. With nothing chosen it returns 0.
            return ids.Count == 0 ? 0 : controller.GetItem(ids[0]).GetInt("spSortId");
        }

        private void Delete()
        {
            NodeProductStateEnum node = (NodeProductStateEnum)cboNode.SelectedIndex;
            // On the recycle bin state the job is labelled 彻底删除. The online flag goes to
            // DelItemInfo as the string "1" or "0", followed by the state and the picture flag.
            string name = node == NodeProductStateEnum.OnRecycleBin ? "彻底删除" : "删除";
            RunOnSelected("DelItemInfo", name, chkDeleteOnline.Checked ? "1" : "0", node, chkDeletePic.Checked);
        }

        private void SaveSort(string type)
        {
            List<int> ids = U.SelectedIds(grid);
            if (ids.Count == 0) return;
            Item sort = (Item)cboSort.SelectedItem;
            // A chosen category, for example 12 "Shoes", gives {12: "Shoes"}. 全部 (id 0) gives a
            // single entry of -1 with an empty name. The "add" or "replace" type is passed on
            // unchanged.
            Dictionary<int, string> dic = sort.Id > 0 ? new Dictionary<int, string> { { sort.Id, sort.Name } } : new Dictionary<int, string> { { -1, "" } };
            RunJob("SaveItemSort", "保存分类", type, ids, ShopId, dic);
        }

        private void SaveAsTemplate()
        {
            List<int> ids = U.SelectedIds(grid);
            if (ids.Count == 0) return;
            Entity shop = controller.GetShopEntityByShopId(ShopId);
            // CopyProToTmp returns the exception or null. The call goes straight to the controller
            // rather than through RunJob, so the page is not shown again.
            Exception ex = new ProductTplController().CopyProToTmp(ids, shop.GetInt("sysId"));
            MessageBox.Show(this, ex == null ? "已存为模板" : "存为模板失败：" + ex.Message, Text);
        }

        /// <summary>
        /// Downloads again the properties of the chosen product's categories that are out of date.
        /// </summary>
        private void UpdateStaleProperties()
        {
            List<int> ids = U.SelectedIds(grid);
            if (ids.Count == 0) return;
            // Only the first chosen product is checked, and its id is passed as a string.
            IList<EntityCustom> stale = presenter.GetSortsWhereNeedUpdateProperty(ids[0].ToString());
            if (stale.Count == 0)
            {
                MessageBox.Show(this, "类目属性已是最新", Text);
                return;
            }
            ExcResult r = U.Start(this, presenter, "update_propertyinfo", "更新类目属性", stale);
            // Ex is read only when ExcSuc is false.
            MessageBox.Show(this, r.ExcSuc ? "已更新" + stale.Count + "个类目的属性" : "更新失败：" + r.Ex.Message, Text);
        }

        /// <summary>
        /// An entry of a combo box: an id and its text.
        /// </summary>
        internal class Item
        {
            /// <summary>
            /// ToString returns Name, so combo boxes show the text while code matches entries by
            /// Id.
            /// </summary>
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
