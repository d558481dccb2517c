using System.Windows.Forms;
using NetShop.Client.Controller;
using NetShop.OperateUtil;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The products of a QQ buy shop, each with the head of its group: make, change, put on sale or
    /// into stock, delete (an uploaded group also on QQ buy), restore, and edit the chosen ones in a
    /// batch.
    /// </summary>
    public class QQBuyProductListForm : ProductListBaseForm
    {
        private readonly QQBuyProductListController controller = new QQBuyProductListController();

        public QQBuyProductListForm() : base("QQ网购商品", 1000, 600, "全部", "出售中", "仓库中", "回收站", "已上传")
        {
            AddSearchRow(true, 0, null);
            bottom.Controls.Add(U.NewButton("上架", () => RunOnSelected("EnlistItem", "上架", ListOperationEnum.OnSale)));
            bottom.Controls.Add(U.NewButton("下架", () => RunOnSelected("EnlistItem", "下架", ListOperationEnum.InStock)));
            bottom.Controls.Add(U.NewButton("删除", () => RunOnSelected("DelItemInfo", "删除", "0", (NodeProductStateEnum)cboNode.SelectedIndex)));
            bottom.Controls.Add(U.NewButton("还原", () => RunOnSelected("RecItemList", "还原")));
            bottom.Controls.Add(U.NewButton("批量编辑", () => OpenOnSelected(ids => new QQBatchEditForm(ShopId, ids))));
            Load += (s, e) => U.LoadShops(controller, 8, cboShop);
        }

        protected override BaseController Controller
        {
            get { return controller; }
        }

        protected override Form NewDetailForm(int shopId, int itemId)
        {
            return new QQBuyProductInfoForm(shopId, itemId);
        }
    }
}
