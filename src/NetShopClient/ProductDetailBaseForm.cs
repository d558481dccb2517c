using System.Collections.Generic;
using System.Windows.Forms;
using DataUtil;
using NetShop.Client.Controller;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// What the product screens of a shop's product (or template) share, of every platform and of
    /// Pinju: name, seller code, price, stock, shop categories and description, read and saved (in
    /// one transaction) through the screen's controller; the screen adds its own rows.
    /// </summary>
    public abstract class ProductDetailBaseForm : Form
    {
        protected readonly int shopId;
        protected readonly int itemId;
        protected readonly bool isTmp;
        protected readonly TableLayoutPanel panel = U.NewPanel();
        private readonly ProductFields fields = new ProductFields();
        private readonly CheckedListBox lstShopSort = new CheckedListBox { Dock = DockStyle.Fill, Height = 80 };
        private readonly TextBox txtContent = new TextBox { Dock = DockStyle.Fill, Multiline = true, Height = 120, ScrollBars = ScrollBars.Vertical };

        /// <summary>
        /// kind names the product (商品, 品聚商品) in the title. The screen adds its own rows, then
        /// calls AddSortAndContentRows.
        /// </summary>
        protected ProductDetailBaseForm(int shopId, int itemId, bool isTmp, string kind, int height)
        {
            this.shopId = shopId;
            this.itemId = itemId;
            this.isTmp = isTmp;
            Text = (itemId > 0 ? "编辑" : "新建") + (isTmp ? kind + "模板" : kind);
            Width = 560;
            Height = height;
            StartPosition = FormStartPosition.CenterParent;
            fields.AddRows(panel, "商家编码");
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(U.NewButton("保存", Save));
            Controls.Add(panel);
            Controls.Add(buttons);
            Load += (s, e) => LoadProduct();
        }

        protected abstract ProductBaseController Controller { get; }

        protected abstract void Insert(IDbHelper helper, Entity item, Dictionary<int, string> sorts);

        protected abstract void Update(IDbHelper helper, Entity item, Dictionary<int, string> sorts);

        /// <summary>
        /// Shows the screen's own values of the product (null for a new one).
        /// </summary>
        protected virtual void ShowOwn(Entity item)
        {
        }

        /// <summary>
        /// Puts the screen's own values into the sp_item entity.
        /// </summary>
        protected virtual void FillOwn(Entity item)
        {
        }

        protected void AddSortAndContentRows()
        {
            U.AddRow(panel, "店铺分类", lstShopSort);
            U.AddRow(panel, "描述", txtContent);
        }

        private void LoadProduct()
        {
            Entity item = itemId <= 0 ? null : Controller.GetPrdOrTmpInfo(isTmp, itemId);
            ShowOwn(item);
            U.ShowShopSorts(lstShopSort, Controller.GetShopSortDt(shopId), item == null ? null : item.GetString("shopSortIds"));
            if (item == null) return;
            fields.Show(item);
            txtContent.Text = Controller.GetContent(isTmp, itemId);
        }

        private void Save()
        {
            if (!fields.Check(this)) return;
            Entity item = new Entity("sp_item");
            if (itemId > 0) item["id"] = itemId;
            item["shopId"] = shopId;
            fields.Fill(item);
            FillOwn(item);
            Dictionary<int, string> sorts = U.CheckedSorts(lstShopSort);
            U.SaveInTransactionAndClose(this, Controller, helper =>
            {
                if (itemId > 0)
                {
                    Update(helper, item, sorts);
                }
                else
                {
                    Insert(helper, item, sorts);
                }
                Controller.UpdateContent(helper, isTmp, item, txtContent.Text);
            });
        }
    }
}
