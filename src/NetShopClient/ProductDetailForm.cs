using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Makes or changes a product (or a template) of a shop: its name, seller code, price, stock,
    /// platform and shop categories and description; shows where the category's property page is.
    /// </summary>
    public class ProductDetailForm : Form
    {
        private readonly ProductDetailController controller = new ProductDetailController();
        private readonly int shopId;
        private readonly int itemId;
        private readonly bool isTmp;
        private readonly ProductFields fields = new ProductFields();
        private readonly ComboBox cboSysSort = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckedListBox lstShopSort = new CheckedListBox { Dock = DockStyle.Fill, Height = 80 };
        private readonly TextBox txtContent = new TextBox { Dock = DockStyle.Fill, Multiline = true, Height = 120, ScrollBars = ScrollBars.Vertical };
        private readonly TextBox txtPage = new TextBox { Dock = DockStyle.Fill, ReadOnly = true };

        public ProductDetailForm(int shopId, int itemId, bool isTmp)
        {
            this.shopId = shopId;
            this.itemId = itemId;
            this.isTmp = isTmp;
            Text = (itemId > 0 ? "编辑" : "新建") + (isTmp ? "商品模板" : "商品");
            Width = 560;
            Height = 560;
            StartPosition = FormStartPosition.CenterParent;
            TableLayoutPanel panel = U.NewPanel();
            fields.AddRows(panel, "商家编码");
            U.AddRow(panel, "类目", cboSysSort);
            U.AddRow(panel, "店铺分类", lstShopSort);
            U.AddRow(panel, "描述", txtContent);
            panel.Controls.Add(U.NewButton("类目属性页", ShowSortPage));
            panel.Controls.Add(txtPage);
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(U.NewButton("保存", Save));
            Controls.Add(panel);
            Controls.Add(buttons);
            Load += (s, e) => LoadProduct();
        }

        private void LoadProduct()
        {
            Entity shop = controller.GetShopEntityByShopId(shopId);
            cboSysSort.Items.Add(new ProductListForm.Item(0, "(无)"));
            cboSysSort.Items.AddRange(U.Items(controller.GetSysSortBySysId(shop.GetInt("sysId")), "name"));
            cboSysSort.SelectedIndex = 0;
            Entity item = itemId <= 0 ? null : controller.GetPrdOrTmpInfo(isTmp, itemId);
            U.ShowShopSorts(lstShopSort, controller.GetShopSortDt(shopId), item == null ? null : item.GetString("shopSortIds"));
            if (item == null) return;
            fields.Show(item);
            cboSysSort.SelectedItem = cboSysSort.Items.Cast<ProductListForm.Item>().FirstOrDefault(i => i.Id == item.GetInt("spSortId")) ?? cboSysSort.Items[0];
            txtContent.Text = controller.GetContent(isTmp, itemId);
        }

        private void ShowSortPage()
        {
            controller.ExcCode = "GetSortUrl";
            controller.ExcName = "类目属性页";
            controller.ExcText = "正在获取类目属性页...";
            NetShop.Common.ExcResult r = ProgressForm.Run(this, controller, new object[] { ((ProductListForm.Item)cboSysSort.SelectedItem).Id });
            txtPage.Text = r.ExcSuc ? (string)r.ResultList[0] : r.Ex.Message;
        }

        private void Save()
        {
            if (!fields.Check(this)) return;
            Entity item = new Entity("sp_item");
            if (itemId > 0) item["id"] = itemId;
            item["shopId"] = shopId;
            fields.Fill(item);
            item["spSortId"] = ((ProductListForm.Item)cboSysSort.SelectedItem).Id;
            Dictionary<int, string> sorts = U.CheckedSorts(lstShopSort);
            U.SaveInTransactionAndClose(this, controller, helper =>
            {
                if (itemId > 0)
                {
                    controller.Update(helper, isTmp, item, sorts, null);
                }
                else
                {
                    controller.Insert(helper, isTmp, item, sorts, new List<PictureInfo>());
                }
                controller.UpdateContent(helper, isTmp, item, txtContent.Text);
            });
        }
    }
}
