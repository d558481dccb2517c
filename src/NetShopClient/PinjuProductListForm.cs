/*
 * Lists a Pinju shop's products on top of ProductListBaseForm. Each bottom button maps to a named
 * job run through RunOnSelected or RunJob, and Load fills the shop lists with the shops of
 * platform 6. Delete, SaveSort, EditContent and ShowUrl act on the selected grid rows. EditContent
 * and ShowUrl use only the lowest selected id, because SelectedIds sorts the ids in ascending
 * order.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.OperateUtil;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The products of a Pinju shop: make, change, put on sale or into stock, delete (with the
    /// pictures of their descriptions in the picture space), restore and purge, set shop categories,
    /// paste into a shop, change the description and open the product's page.
    /// </summary>
    public class PinjuProductListForm : ProductListBaseForm
    {
        private readonly PinjuProductListController controller = new PinjuProductListController();
        private readonly CheckBox chkPasteAsTpl = new CheckBox { Text = "粘贴为模板", AutoSize = true };
        private readonly CheckBox chkDeletePic = new CheckBox { Text = "同时删除图片空间的图片", AutoSize = true };

        public PinjuProductListForm() : base("品聚商品", 1100, 620, "全部", "出售中", "仓库中", "已删除")
        {
            query.PageSize = 1000;
            AddSearchRow(false, -1, "(无分类)");
            // Putting on sale and into stock share the EnlistItem job and differ only in the
            // operation passed.
            bottom.Controls.Add(U.NewButton("上架", () => RunOnSelected("EnlistItem", "上架", ListOperationEnum.OnSale)));
            bottom.Controls.Add(U.NewButton("下架", () => RunOnSelected("EnlistItem", "下架", ListOperationEnum.InStock)));
            bottom.Controls.Add(U.NewButton("删除", Delete));
            bottom.Controls.Add(chkDeletePic);
            bottom.Controls.Add(U.NewButton("还原", () => RunOnSelected("RecItemList", "还原")));
            // Purging acts on the whole shop rather than on the selection, and reuses the picture
            // check box to delete picture space pictures as well.
            bottom.Controls.Add(U.NewButton("清空已删除", () => RunJob("DelItemListOver", "彻底删除", ShopId, chkDeletePic.Checked)));
            bottom.Controls.Add(U.NewButton("设为所选分类", SaveSort));
            AddPasteButtons(chkPasteAsTpl);
            bottom.Controls.Add(U.NewButton("修改描述", EditContent));
            bottom.Controls.Add(U.NewButton("商品网页", ShowUrl));
            // 6 is the sysId the shops are filtered on; ShowUrl passes the same value when reading
            // product info.
            Load += (s, e) => U.LoadShops(controller, 6, cboShop, cboTargetShop);
        }

        protected override BaseController Controller
        {
            get { return controller; }
        }

        protected override Form NewDetailForm(int shopId, int itemId)
        {
            return new PinjuProductDetailForm(shopId, itemId, false);
        }

        private void Delete()
        {
            NodeProductStateEnum node = (NodeProductStateEnum)cboNode.SelectedIndex;
            // The node list's index is taken as the product state. Under the deleted node the job
            // is named as permanent deletion; elsewhere it is a plain deletion.
            RunOnSelected("DelItemInfo", node == NodeProductStateEnum.已删除 ? "彻底删除" : "删除", "0", node, chkDeletePic.Checked);
        }

        private void SaveSort()
        {
            List<int> ids = U.SelectedIds(grid);
            if (ids.Count == 0) return;
            // Only the one category chosen in cboSort is sent, in replace mode, so each selected
            // product's shop categories become that single entry.
            ProductListForm.Item sort = (ProductListForm.Item)cboSort.SelectedItem;
            RunJob("SaveItemSort", "保存分类", "replace", ids, ShopId, new Dictionary<int, string> { { sort.Id, sort.Name } });
        }

        private void EditContent()
        {
            List<int> ids = U.SelectedIds(grid);
            if (ids.Count == 0) return;
            using (Form f = new Form { Text = "修改描述", Width = 500, Height = 360, StartPosition = FormStartPosition.CenterParent })
            {
                // The text is loaded with the description of the lowest selected id.
                TextBox txt = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, Text = new ProductBaseController().GetContent(false, ids[0]) };
                Button ok = new Button { Text = "保存", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                f.Controls.Add(txt);
                f.Controls.Add(ok);
                // The description is saved only when the dialog returns OK; closing it any other
                // way drops the edit.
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
            // Info is fetched for all selected ids, but only the entry of the lowest id is read.
            Entity item = controller.GetSelectedPrdInfo(ids, 6)[ids[0]];
            string url = item.GetString("url");
            // An empty url is taken to mean the product has no Pinju page yet.
            MessageBox.Show(this, url.Length == 0 ? "商品还没有上传到品聚" : url, Text);
        }
    }
}
