/*
 * Shows one complaint's header and its message list, and lets the user add a message through
 * ComplainMessagePresenter. The list is fetched at the end of the constructor and again after each
 * successful save. Both fetches use a DTO that carries only the complaint id.
 */
using System;
using System.Windows.Forms;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;

namespace NetShop.Client.View
{
    /// <summary>
    /// A complaint with its messages; the seller adds a message.
    /// </summary>
    public class ComplainMessageForm : Form, IComplainMessageView
    {
        private readonly ComplainMessagePresenter presenter;
        private readonly int complainId;
        private readonly TextBox txtInfo = new TextBox { Dock = DockStyle.Top, Multiline = true, ReadOnly = true, Height = 80 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        private readonly TextBox txtMessage = new TextBox { Width = 320 };
        private readonly CheckBox chkUpload = new CheckBox { Text = "上传到网店", AutoSize = true, Checked = true };

        public ComplainMessageForm(int complainId)
        {
            this.complainId = complainId;
            presenter = new ComplainMessagePresenter(this);
            Text = "投诉留言";
            Width = 640;
            Height = 420;
            StartPosition = FormStartPosition.CenterParent;
            Button btnSend = new Button { Text = "留言", AutoSize = true };
            // The text goes as typed, with no check here, and chkUpload's state is passed
            // alongside it.
            btnSend.Click += (s, e) => presenter.SaveComplainMessage(new ComplainMessageDTO { ComplainId = complainId, Message = txtMessage.Text }, chkUpload.Checked);
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.AddRange(new Control[] { txtMessage, chkUpload, btnSend });
            GridHeaders.Apply(grid, "sender", "留言人", "content", "内容", "createTime", "时间", "isUpload", "已上传");
            Controls.Add(grid);
            Controls.Add(txtInfo);
            Controls.Add(bottom);
            // This is called last, once every control exists, because AfterLoad writes into
            // txtInfo and grid.
            presenter.getComplainMessage(new ComplainMessageDTO { ComplainId = complainId });
        }

        public void AfterLoad(ComplainMessageDTO dto)
        {
            txtInfo.Text = "投诉单号：" + dto.ComplainCode + "  订单：" + dto.OrderCode + "  买家：" + dto.BuyerNick + Environment.NewLine
                + "类型：" + dto.ComplainType + "  状态：" + dto.ComplainState + Environment.NewLine + dto.Content;
            grid.DataSource = dto.Messages;
        }

        public void AfterCommit(Exception ex, bool suc)
        {
            // There are three outcomes: an exception is shown with its message, suc false gets the
            // hint about empty text or an already handled complaint, and success clears the box
            // and reloads the list so the new message appears.
            if (ex != null) MessageBox.Show(this, "保存投诉留言信息失败：" + ex.Message);
            else if (!suc) MessageBox.Show(this, "请填写留言内容（已处理的投诉不能再留言）");
            else
            {
                txtMessage.Text = "";
                presenter.getComplainMessage(new ComplainMessageDTO { ComplainId = complainId });
            }
        }
    }
}
