/*
 * A start-up guide whose only state is a don't-show-again checkbox, read from and written to the
 * user setting Navigate/Start/NotShow through NavigatePresenter. The presenter calls back
 * AfterCommit or AfterCancel, which close the form with the matching dialog result.
 */
using System.Windows.Forms;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;

namespace NetShop.Client.View
{
    /// <summary>
    /// The guide window; its choice is kept as a user setting, on OK and on Cancel.
    /// </summary>
    public class NavigateForm : Form, INavigateView
    {
        private readonly NavigatePresenter presenter;
        private readonly CheckBox chkNotShow = new CheckBox { Text = "下次不再显示", AutoSize = true, Dock = DockStyle.Top };

        public NavigateForm()
        {
            presenter = new NavigatePresenter(this);
            Text = "使用向导";
            Width = 420;
            Height = 200;
            StartPosition = FormStartPosition.CenterParent;
            Label info = new Label { Text = "先在店铺管理中添加店铺，再下载商品和订单。", Dock = DockStyle.Top, Height = 40 };
            Button btnOk = new Button { Text = "确定" };
            Button btnCancel = new Button { Text = "取消" };
            btnOk.Click += (s, e) => presenter.OnCommit(Dto());
            btnCancel.Click += (s, e) => presenter.OnCancel(Dto());
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(btnOk);
            buttons.Controls.Add(btnCancel);
            Controls.Add(chkNotShow);
            Controls.Add(info);
            Controls.Add(buttons);
            // The box is ticked only when the stored value is "1"; the default passed for a
            // missing setting is "0".
            chkNotShow.Checked = presenter.GetUserConfig("Navigate", "Start", "NotShow", "0") == "1";
        }

        private NavigateDTO Dto()
        {
            // Built at click time, so the value sent is the checkbox state at that moment: "1"
            // when ticked, "0" when not.
            return new NavigateDTO { SectionGroup = "Navigate", Section = "Start", ConfigKey = "NotShow", ConfigValue = chkNotShow.Checked ? "1" : "0" };
        }

        public void AfterCommit(NavigateDTO dto)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        public void AfterCancel()
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
