/*
 * Lists the product templates of the user's shops, including the local one, with 全部 first. Edit
 * opens the product screen with true as its third argument, where the product list passes false.
 * Delete runs the controller's DelTmp job.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The product templates of the user's shops: search, change and delete.
    /// </summary>
    public class ProductTplForm : ProductTplBaseForm
    {
        private readonly ProductTplController controller = new ProductTplController();

        public ProductTplForm() : base("商品模板")
        {
            Load += (s, e) => ShowShops(controller.GetShopListContainsLocalShop());
        }

        protected override BaseController Controller
        {
            get { return controller; }
        }

        protected override Form NewDetailForm(int shopId, int itemId)
        {
            return new ProductDetailForm(shopId, itemId, true);
        }

        protected override void DeleteTemplates(List<int> ids)
        {
            NetShop.Common.ExcResult r = U.Run(this, controller, "DelTmp", "删除模板", ids);
            // ResultList[0] is read as the number of templates that failed to delete; for example
            // 2 gives 有2个模板删除失败, and 0 shows nothing.
            if (r != null && DataConvert.ToInt(r.ResultList[0]) > 0) MessageBox.Show(this, "有" + r.ResultList[0] + "个模板删除失败", Text);
        }
    }
}
