/*
 * Shows the shop's QQ categories as check boxes. When the form loads it checks the ids passed in,
 * and after OK the caller reads the checked ids from SelectedIds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DataUtil;
using NetShop.Client.Controller;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Chooses the shop categories of a QQ buy product.
    /// </summary>
    public class QQBuyChooseShopSortForm : Form
    {
        private readonly QQBuyChooseShopSortController controller = new QQBuyChooseShopSortController();
        private readonly CheckedListBox lstSort = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

        public QQBuyChooseShopSortForm(int shopId, List<int> chosen)
        {
            Text = "选择店铺分类";
            Width = 320;
            Height = 400;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(U.NewButton("确定", () => { DialogResult = DialogResult.OK; Close(); }));
            Controls.Add(lstSort);
            Controls.Add(buttons);
            // The list is filled when the form loads rather than in the constructor, so the
            // controller is queried only once the dialog is shown.
            Load += (s, e) =>
            {
                foreach (Entity sort in controller.GetQQPrecedenceList(shopId))
                {
                    int id = sort.GetInt("id");
                    // A category starts checked when its id is in chosen, so reopening the dialog
                    // keeps the earlier choice.
                    lstSort.Items.Add(new ProductListForm.Item(id, sort.GetString("sortName")), chosen.Contains(id));
                }
            };
        }

        public List<int> SelectedIds
        {
            // The ids follow the list's order, not the order of chosen.
            get { return lstSort.CheckedItems.Cast<ProductListForm.Item>().Select(i => i.Id).ToList(); }
        }
    }
}
