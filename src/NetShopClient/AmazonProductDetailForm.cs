/*
 * An editor for one Amazon product or template (chosen by isTmp), loaded and saved through
 * AmazonProductDetailController. The shared fields, with SKU as the code label, come from
 * ProductFields. The other fields are split into one entity per table, which Save builds and
 * passes to Insert or Update inside a transaction run by PlatformFormUtil. An itemId above zero
 * means an existing record is loaded when the form opens and updated on save; otherwise a new one
 * is inserted into shopId.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Makes or changes an Amazon product (or template): its name, SKU, price, stock, parent (for a
    /// variation), Amazon categories, brand, warranty, warnings, search words, description and
    /// pictures; shows the ASIN Amazon gave it.
    /// </summary>
    public class AmazonProductDetailForm : Form
    {
        private readonly AmazonProductDetailController controller = new AmazonProductDetailController();
        /// <summary>
        /// Used only when inserting a new record.
        /// </summary>
        private readonly int shopId;
        private readonly int itemId;
        /// <summary>
        /// Passed to every controller call to pick the product or the template tables, and used in
        /// the title.
        /// </summary>
        private readonly bool isTmp;
        private readonly ProductFields fields = new ProductFields();
        private readonly TextBox txtParent = new TextBox { Dock = DockStyle.Fill };
        /// <summary>
        /// Holds ProductListForm.Item entries, from the loaded product and from
        /// AmazonProductCatalogForm.
        /// </summary>
        private readonly ListBox lstSort = new ListBox { Dock = DockStyle.Fill, Height = 40 };
        private readonly TextBox txtBrand = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtManufacturer = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtAsin = new TextBox { Dock = DockStyle.Fill, ReadOnly = true };
        private readonly TextBox txtWarranty = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtWarnings = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtKeyWords = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtContent = new TextBox { Dock = DockStyle.Fill, Multiline = true, Height = 80, ScrollBars = ScrollBars.Vertical };
        private readonly ListBox lstPictures = new ListBox { Dock = DockStyle.Fill, Height = 60 };
        /// <summary>
        /// The list shows only the product's own category; its other ones stay unless the list is changed.
        /// </summary>
        private bool sortsChanged;

        public AmazonProductDetailForm(int shopId, int itemId, bool isTmp)
        {
            this.shopId = shopId;
            this.itemId = itemId;
            this.isTmp = isTmp;
            // For example, itemId 0 with isTmp true gives "新建亚马逊商品模板", and itemId 12 with isTmp
            // false gives "编辑亚马逊商品".
            Text = (itemId > 0 ? "编辑" : "新建") + (isTmp ? "亚马逊商品模板" : "亚马逊商品");
            Width = 600;
            Height = 680;
            StartPosition = FormStartPosition.CenterParent;
            TableLayoutPanel panel = U.NewPanel();
            fields.AddRows(panel, "SKU");
            U.AddRow(panel, "父商品编号", txtParent);
            U.AddRow(panel, "类目", lstSort);
            U.AddRow(panel, "品牌", txtBrand);
            U.AddRow(panel, "制造商", txtManufacturer);
            U.AddRow(panel, "ASIN", txtAsin);
            U.AddRow(panel, "保修", txtWarranty);
            U.AddRow(panel, "警示", txtWarnings);
            U.AddRow(panel, "搜索关键字", txtKeyWords);
            U.AddRow(panel, "描述", txtContent);
            U.AddRow(panel, "图片", lstPictures);
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(U.NewButton("添加类目", AddSort));
            buttons.Controls.Add(U.NewButton("移除类目", () => { if (lstSort.SelectedItem != null) { lstSort.Items.Remove(lstSort.SelectedItem); sortsChanged = true; } }));
            U.AddPictureButtons(buttons, lstPictures);
            buttons.Controls.Add(U.NewButton("保存", Save));
            Controls.Add(panel);
            Controls.Add(buttons);
            Load += (s, e) => LoadProduct();
        }

        private void LoadProduct()
        {
            // A new record (itemId 0 or less) starts with empty fields.
            if (itemId <= 0) return;
            Entity item = null, content = null, amazon = null, warranty = null, warnings = null, keyWords = null;
            List<PictureInfo> pictures = null;
            // The controller fills each entity by ref. Below, content, amazon, warranty, warnings
            // and keyWords are read only after a null check.
            controller.GetPrdOrTmpInfo(isTmp, itemId, ref item, ref content, ref amazon, ref warranty, ref warnings, ref keyWords, ref pictures);
            fields.Show(item);
            // A parentId of 0 or less is shown as an empty box.
            txtParent.Text = item.GetInt("parentId") > 0 ? item.GetString("parentId") : "";
            // Only the spSortId category is shown. This is why sortsChanged decides whether
            // categories are written back.
            Entity catalog = new AmazonProductCatalogController().GetAmazonCatalogBySortId(item.GetInt("spSortId"));
            if (catalog != null) lstSort.Items.Add(new ProductListForm.Item(catalog.GetInt("id"), catalog.GetString("name")));
            txtContent.Text = content == null ? "" : content.GetString("content");
            if (amazon != null)
            {
                txtBrand.Text = amazon.GetString("brand");
                txtManufacturer.Text = amazon.GetString("manufacturer");
                txtAsin.Text = amazon.GetString("asin");
            }
            txtWarranty.Text = warranty == null ? "" : warranty.GetString("warranty");
            txtWarnings.Text = warnings == null ? "" : warnings.GetString("warnings");
            txtKeyWords.Text = keyWords == null ? "" : keyWords.GetString("keyWords");
            // Pictures are listed in PicIndex order, because Save renumbers them 0, 1, 2 and so on
            // by their position in the list.
            foreach (PictureInfo pic in pictures.OrderBy(p => p.PicIndex)) lstPictures.Items.Add(pic.FullPath);
        }

        private void AddSort()
        {
            using (AmazonProductCatalogForm f = new AmazonProductCatalogForm())
            {
                if (f.ShowDialog(this) == DialogResult.OK && f.SelectedSort != null)
                {
                    // sortsChanged is set only when a category is actually picked; cancelling the
                    // dialog leaves it as it was.
                    lstSort.Items.Add(f.SelectedSort);
                    sortsChanged = true;
                }
            }
        }

        /// <summary>
        /// Builds an entity for the named table with one column set. Save adds more columns where a
        /// table needs them, such as manufacturer on the amazon entity.
        /// </summary>
        private static Entity Part(string table, string column, string value)
        {
            Entity e = new Entity(table);
            e[column] = value;
            return e;
        }

        private void Save()
        {
            if (!fields.Check(this)) return;
            Entity item = new Entity("sp_item");
            fields.Fill(item);
            item["parentId"] = DataConvert.ToInt(txtParent.Text);
            Entity content = Part("sp_itemContent", "content", txtContent.Text);
            Entity amazon = Part("amazon_sp_item", "brand", txtBrand.Text.Trim());
            amazon["manufacturer"] = txtManufacturer.Text.Trim();
            Entity warranty = Part("amazon_sp_itemWarranty", "warranty", txtWarranty.Text);
            Entity warnings = Part("amazon_sp_itemWarnings", "warnings", txtWarnings.Text);
            Entity keyWords = Part("amazon_sp_itemKeyWords", "keyWords", txtKeyWords.Text);
            // When editing with the category list untouched, null is sent so the stored
            // categories, including ones the list never showed, are left alone. A new item always
            // sends the list, even an empty one. For example, an edit that only changes the price
            // sends null, while removing the shown category sends an empty list.
            List<Entity> sorts = !sortsChanged && itemId > 0 ? null : lstSort.Items.Cast<ProductListForm.Item>().Select(i =>
            {
                Entity sort = new Entity("sp_sysSort");
                sort["sysSortId"] = i.Id;
                return sort;
            }).ToList();
            // Order follows the list: the third entry gets PicIndex 2.
            List<PictureInfo> pictures = lstPictures.Items.Cast<string>().Select((p, i) => new PictureInfo { FullPath = p, PicIndex = i }).ToList();
            // The helper from SaveInTransactionAndClose is passed to the controller, so all the
            // writes share its transaction.
            U.SaveInTransactionAndClose(this, controller, helper =>
            {
                if (itemId > 0)
                {
                    controller.Update(helper, isTmp, itemId, item, content, amazon, warranty, warnings, keyWords, sorts, pictures);
                }
                else
                {
                    controller.Insert(helper, isTmp, null, shopId, item, content, amazon, warranty, warnings, keyWords, sorts, pictures);
                }
            });
        }
    }
}
