/*
 * The template list on ProductTplBaseForm, showing only shops whose sysId is 5 (the value the
 * Amazon list form also loads shops by). It opens AmazonProductDetailForm in template mode and
 * deletes templates through AmazonProductTplController.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NetShop.Client.Controller;

namespace NetShop.Client.View
{
    /// <summary>
    /// The product templates of the user's Amazon shops: search, change and delete.
    /// </summary>
    public class AmazonProductTplForm : ProductTplBaseForm
    {
        private readonly AmazonProductTplController controller = new AmazonProductTplController();

        public AmazonProductTplForm() : base("亚马逊商品模板")
        {
            Load += (s, e) => ShowShops(controller.GetShopList().Where(shop => shop.GetInt("sysId") == 5));
        }

        protected override BaseController Controller
        {
            get { return controller; }
        }

        protected override Form NewDetailForm(int shopId, int itemId)
        {
            return new AmazonProductDetailForm(shopId, itemId, true);
        }

        protected override void DeleteTemplates(List<int> ids)
        {
            // The ids go as one comma-joined string, e.g. 3, 7 and 9 become "3,7,9". A failure is
            // shown in a message box, not thrown.
            System.Exception ex = controller.DelTmp(string.Join(",", ids));
            if (ex != null) MessageBox.Show(this, "删除模板失败：" + ex.Message, Text);
        }
    }
}
