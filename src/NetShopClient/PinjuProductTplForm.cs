/*
 * Lists the templates of the user's Pinju shops on top of ProductTplBaseForm. It supplies the
 * Pinju template controller, opens the detail form in template mode, and deletes through a counted
 * job that reports how many deletions failed.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using NetShop.Client.Controller;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The product templates of the user's Pinju shops: search, change and delete.
    /// </summary>
    public class PinjuProductTplForm : ProductTplBaseForm
    {
        private readonly PinjuProductTplController controller = new PinjuProductTplController();

        public PinjuProductTplForm() : base("品聚商品模板")
        {
            // Each change of shop runs the search again, so the list follows the chosen shop.
            cboShop.SelectedIndexChanged += (s, e) => Search();
            Load += (s, e) => U.LoadShops(controller, 6, cboShop);
        }

        protected override BaseController Controller
        {
            get { return controller; }
        }

        protected override Form NewDetailForm(int shopId, int itemId)
        {
            // true makes the detail form work on a template rather than a product.
            return new PinjuProductDetailForm(shopId, itemId, true);
        }

        protected override void DeleteTemplates(List<int> ids)
        {
            U.RunCounted(this, controller, "DelTmp", "删除模板", ids);
        }
    }
}
