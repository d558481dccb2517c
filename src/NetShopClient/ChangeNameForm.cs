/*
 * Edits a product's name and its seller code in one dialog. The constructor loads the current
 * values. Each save button first asks the controller how many products already use the new value
 * and refuses with a message when that count is above zero. Otherwise it saves and reports success
 * or failure. The name and the code are checked and saved separately, so each button sends only
 * its own text box.
 */
using System.Windows.Forms;
using DataUtil;
using NetShop.Client.Controller;

namespace NetShop.Client.View
{
    /// <summary>
    /// Renames a product or changes its seller code; a name or code that another product of the
    /// shop has is refused.
    /// </summary>
    public class ChangeNameForm : Form
    {
        private readonly ChangeNameController controller = new ChangeNameController();
        private readonly string itemId;
        private readonly TextBox txtName = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtCode = new TextBox { Dock = DockStyle.Fill };

        public ChangeNameForm(int itemId)
        {
            // The id is kept as a string for the controller calls; the same string is passed twice
            // to each save.
            this.itemId = itemId.ToString();
            Text = "修改名称和编码";
            Width = 420;
            Height = 180;
            StartPosition = FormStartPosition.CenterParent;
            // When nothing is found for the id, both boxes start empty.
            Entity item = new ProductBaseController().GetPrdOrTmpInfo(false, itemId);
            txtName.Text = item == null ? "" : item.GetString("name");
            txtCode.Text = item == null ? "" : item.GetString("code");
            Button btnName = new Button { Text = "保存名称", AutoSize = true };
            Button btnCode = new Button { Text = "保存编码", AutoSize = true };
            // With DialogResult Cancel and CancelButton set, both Esc and this button close the
            // dialog.
            Button btnClose = new Button { Text = "关闭", AutoSize = true, DialogResult = DialogResult.Cancel };
            btnName.Click += (s, e) => SaveName();
            btnCode.Click += (s, e) => SaveCode();
            CancelButton = btnClose;
            TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, Padding = new Padding(8) };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.Controls.Add(new Label { Text = "商品名称", AutoSize = true }, 0, 0);
            panel.Controls.Add(txtName, 1, 0);
            panel.Controls.Add(btnName, 2, 0);
            panel.Controls.Add(new Label { Text = "商家编码", AutoSize = true }, 0, 1);
            panel.Controls.Add(txtCode, 1, 1);
            panel.Controls.Add(btnCode, 2, 1);
            panel.Controls.Add(btnClose, 2, 2);
            Controls.Add(panel);
        }

        private void SaveName()
        {
            // Any count above zero blocks the save, and the text box keeps what was typed.
            if (controller.CheckName(itemId, txtName.Text) > 0)
            {
                MessageBox.Show(this, "店铺中已有同名的商品", Text);
                return;
            }
            // ent is required by the save's ref parameter and is not used afterwards.
            Entity ent = null;
            MessageBox.Show(this, controller.SaveProductName(itemId, itemId, txtName.Text, ref ent) ? "名称已保存" : "名称保存失败", Text);
        }

        private void SaveCode()
        {
            if (controller.CheckSellerCode(itemId, txtCode.Text) > 0)
            {
                MessageBox.Show(this, "店铺中已有相同商家编码的商品", Text);
                return;
            }
            Entity ent = null;
            MessageBox.Show(this, controller.SaveProductSellerCode(itemId, itemId, txtCode.Text, ref ent) ? "编码已保存" : "编码保存失败", Text);
        }
    }
}
