using System;
using System.Windows.Forms;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using NetShopEngine;

namespace NetShop.Client.View
{
    /// <summary>
    /// The seller's messages to the buyer of a refund, and a new one.
    /// </summary>
    public class RefundMessageForm : Form, IRefundMessageView
    {
        private readonly RefundMessagePresenter presenter;
        private readonly TextBox txtInfo = new TextBox { Dock = DockStyle.Top, Multiline = true, ReadOnly = true, Height = 60 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        private readonly Label lblSys = new Label { AutoSize = true };
        private readonly TextBox txtMessage = new TextBox { Width = 300 };
        private readonly CheckBox chkUpload = new CheckBox { Text = "上传到网店", AutoSize = true, Checked = true };
        private readonly int refundmentId;

        public RefundMessageForm(int refundmentId)
        {
            this.refundmentId = refundmentId;
            presenter = new RefundMessagePresenter(this);
            Text = "退款留言";
            Width = 560;
            Height = 360;
            StartPosition = FormStartPosition.CenterParent;
            Button btnSave = new Button { Text = "留言", AutoSize = true };
            btnSave.Click += (s, e) => presenter.OnCommit(new RefundMessageDTO { RefundmentId = refundmentId, Message = txtMessage.Text }, chkUpload.Checked);
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.AddRange(new Control[] { lblSys, txtMessage, chkUpload, btnSave });
            GridHeaders.Apply(grid, "message", "留言", "operateTime", "时间");
            Controls.Add(grid);
            Controls.Add(txtInfo);
            Controls.Add(bottom);
            presenter.OnLoad(new RefundMessageDTO { RefundmentId = refundmentId });
        }

        public void AfterLoad(RefundMessageDTO dto, Exception ex)
        {
            if (ex != null)
            {
                MessageBox.Show(this, "获取留言信息出现异常：" + ex.Message);
                return;
            }
            txtInfo.Text = "退款编号：" + dto.RefundCode + "  订单：" + dto.OrderCode + "  买家：" + dto.BuyerNick + Environment.NewLine
                + "退款金额：" + dto.RefundFee + "  退款原因：" + dto.Reason;
            grid.DataSource = dto.Messages;
            txtMessage.Text = dto.Message;
            presenter.getSystemId(dto.ShopId);
        }

        public void AfterGetSystemId(int sysId)
        {
            lblSys.Text = "平台：" + SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(sysId));
        }

        public void AfterCommit(Exception ex, bool suc)
        {
            if (ex != null) MessageBox.Show(this, "保存留言失败：" + ex.Message);
            else if (!suc) MessageBox.Show(this, "请填写留言内容");
            else
            {
                MessageBox.Show(this, chkUpload.Checked ? "留言已保存，并加入上传任务" : "留言已保存");
                presenter.OnLoad(new RefundMessageDTO { RefundmentId = refundmentId });
            }
        }
    }
}
