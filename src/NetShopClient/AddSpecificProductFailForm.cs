/*
 * A notice dialog in the view–presenter style. The OK button hands the "don't show again" check
 * box state to the presenter's OnCommit in a DTO. AfterCommit, part of
 * IAddSpecificProductFailView, is what closes the form.
 */
using System.Windows.Forms;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;

namespace NetShop.Client.View
{
    /// <summary>
    /// The notice that chosen products could not be added, with "don't show again".
    /// </summary>
    public class AddSpecificProductFailForm : Form, IAddSpecificProductFailView
    {
        private readonly AddSpecificProductFailPresenter presenter;
        private readonly CheckBox chkNotShowAgain = new CheckBox { Text = "不再提示", AutoSize = true, Dock = DockStyle.Bottom };

        public AddSpecificProductFailForm()
        {
            // The presenter is given this form as its view, which exposes AfterCommit.
            presenter = new AddSpecificProductFailPresenter(this);
            Text = "添加失败";
            Width = 380;
            Height = 170;
            StartPosition = FormStartPosition.CenterParent;
            Label text = new Label { Text = "指定的商品未能加入下载：今日可下载的数量已用完，开通指定商品下载服务后下载数量不限。", Dock = DockStyle.Fill };
            Button ok = new Button { Text = "确定", Dock = DockStyle.Bottom };
            // The click does not close the form itself; closing happens only through AfterCommit.
            ok.Click += (s, e) => presenter.OnCommit(new AddSpecificProductFailDTO { NotShowAgain = chkNotShowAgain.Checked });
            Controls.Add(text);
            // Both bottom-docked controls stack upward from the bottom edge. The button, added
            // after the check box, is docked first and so lies lowest.
            Controls.Add(chkNotShowAgain);
            Controls.Add(ok);
        }

        public void AfterCommit()
        {
            Close();
        }
    }
}
