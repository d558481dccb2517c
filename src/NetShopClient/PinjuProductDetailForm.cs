/*
 * Edits a Pinju product or template on top of ProductDetailBaseForm. It supplies the Pinju
 * controller and the insert and update steps, which use the database helper they are given. For a
 * new product it adds a field naming another product whose stock the new one shares.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Makes or changes a Pinju product (or template): name, seller code, price, stock, shop
    /// categories and description; a new product can share the stock of another product.
    /// </summary>
    public class PinjuProductDetailForm : ProductDetailBaseForm
    {
        private readonly PinjuProductDetailController controller = new PinjuProductDetailController();
        private readonly TextBox txtKcItem = new TextBox { Dock = DockStyle.Fill };

        public PinjuProductDetailForm(int shopId, int itemId, bool isTmp) : base(shopId, itemId, isTmp, "品聚商品", 520)
        {
            // The shared-stock row is added only when itemId is 0 or less, meaning a new product.
            // For an existing product the box stays empty, so Insert would take the plain branch.
            if (itemId <= 0) U.AddRow(panel, "共享库存的商品编号", txtKcItem);
            AddSortAndContentRows();
        }

        protected override ProductBaseController Controller
        {
            get { return controller; }
        }

        protected override void Insert(IDbHelper helper, Entity item, Dictionary<int, string> sorts)
        {
            // A non-blank product number, trimmed, selects the insert that also links the stock to
            // that product; both branches pass an empty picture list.
            if (txtKcItem.Text.Trim().Length > 0)
            {
                controller.InsertAndCreateKcItem(helper, isTmp, txtKcItem.Text.Trim(), item, sorts, new List<PictureInfo>());
            }
            else
            {
                controller.Insert(helper, isTmp, item, sorts, new List<PictureInfo>());
            }
        }

        protected override void Update(IDbHelper helper, Entity item, Dictionary<int, string> sorts)
        {
            // Update passes null for the pictures, where Insert passes an empty list.
            controller.Update(helper, isTmp, item, sorts, null);
        }
    }
}
