/*
 * Adds a platform category and its property page to the shared product screen. The category list
 * holds the categories of the shop's platform, with a leading (无) entry of id 0. The chosen id is
 * written to spSortId before the shared save, which runs Insert or Update in its transaction. The
 * property page button passes the chosen id to the controller's GetSortUrl operation and shows the
 * returned address, or the error message, in a read-only box.
 */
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
    public class ProductDetailForm : ProductDetailBaseForm
    {
        private readonly ProductDetailController controller = new ProductDetailController();
        private readonly ComboBox cboSysSort = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox txtPage = new TextBox { Dock = DockStyle.Fill, ReadOnly = true };

        public ProductDetailForm(int shopId, int itemId, bool isTmp) : base(shopId, itemId, isTmp, "商品", 560)
        {
            U.AddRow(panel, "类目", cboSysSort);
            AddSortAndContentRows();
            // Added after the category, shop category and description rows, so they come last in
            // the panel.
            panel.Controls.Add(U.NewButton("类目属性页", ShowSortPage));
            panel.Controls.Add(txtPage);
        }

        protected override ProductBaseController Controller
        {
            get { return controller; }
        }

        protected override void ShowOwn(Entity item)
        {
            // The shop's sysId selects which platform's categories fill the list.
            Entity shop = controller.GetShopEntityByShopId(shopId);
            cboSysSort.Items.Add(new ProductListForm.Item(0, "(无)"));
            cboSysSort.Items.AddRange(U.Items(controller.GetSysSortBySysId(shop.GetInt("sysId")), "name"));
            cboSysSort.SelectedIndex = 0;
            if (item == null) return;
            // A saved spSortId not in the list falls back to (无), id 0.
            cboSysSort.SelectedItem = cboSysSort.Items.Cast<ProductListForm.Item>().FirstOrDefault(i => i.Id == item.GetInt("spSortId")) ?? cboSysSort.Items[0];
        }

        protected override void FillOwn(Entity item)
        {
            item["spSortId"] = ((ProductListForm.Item)cboSysSort.SelectedItem).Id;
        }

        protected override void Insert(IDbHelper helper, Entity item, Dictionary<int, string> sorts)
        {
            // A new product is inserted with an empty picture list, while Update passes null.
            controller.Insert(helper, isTmp, item, sorts, new List<PictureInfo>());
        }

        protected override void Update(IDbHelper helper, Entity item, Dictionary<int, string> sorts)
        {
            controller.Update(helper, isTmp, item, sorts, null);
        }

        private void ShowSortPage()
        {
            controller.ExcCode = "GetSortUrl";
            controller.ExcName = "类目属性页";
            controller.ExcText = "正在获取类目属性页...";
            // Runs the operation named just above, with the chosen category id, through the
            // progress dialog. On success the first result is the page address; on failure the
            // exception's message is shown instead.
            NetShop.Common.ExcResult r = ProgressForm.Run(this, controller, new object[] { ((ProductListForm.Item)cboSysSort.SelectedItem).Id });
            txtPage.Text = r.ExcSuc ? (string)r.ResultList[0] : r.Ex.Message;
        }
    }
}
