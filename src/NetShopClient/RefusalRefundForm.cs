using System;
using System.Windows.Forms;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using NetShopEngine;

namespace NetShop.Client.View
{
    /// <summary>
    /// Refuses a refund with the seller's reason.
    /// </summary>
    public class RefusalRefundForm : Form, IRefusalRefundView
    {
        private readonly RefusalRefundPresenter presenter;
        private readonly TextBox txtInfo = new TextBox { Dock = DockStyle.Top, Multiline = true, ReadOnly = true, Height = 60 };
        private readonly Label lblSys = new Label { AutoSize = true };
        private readonly TextBox txtReason = new TextBox { Width = 320 };
        private readonly CheckBox chkUpload = new CheckBox { Text = "保存后上传到网店", AutoSize = true, Checked = true };
        private RefusalRefundDTO dto;

        public RefusalRefundForm(int refundmentId)
        {
            presenter = new RefusalRefundPresenter(this);
            Text = "拒绝退款";
            Width = 520;
            Height = 220;
            StartPosition = FormStartPosition.CenterParent;
            Button btnSave = new Button { Text = "拒绝退款", AutoSize = true };
            btnSave.Click += (s, e) => { dto.RefuseReason = txtReason.Text; presenter.OnCommit(dto, chkUpload.Checked); };
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            panel.Controls.AddRange(new Control[] { lblSys, new Label { Text = "拒绝理由", AutoSize = true }, txtReason, chkUpload, btnSave });
            Controls.Add(panel);
            Controls.Add(txtInfo);
            presenter.OnLoad(new RefusalRefundDTO { RefundmentId = refundmentId });
        }

        public void AfterLoad(RefusalRefundDTO dto, Exception ex)
        {
            this.dto = dto;
            if (ex != null)
            {
                MessageBox.Show(this, "获取退款信息出现异常：" + ex.Message);
                return;
            }
            txtInfo.Text = "退款编号：" + dto.RefundCode + "  订单：" + dto.OrderCode + "  买家：" + dto.BuyerNick + Environment.NewLine
                + "退款金额：" + dto.RefundFee + "  退款原因：" + dto.Reason;
            txtReason.Text = dto.RefuseReason;
            presenter.getSystemId(dto.ShopId);
        }

        public void AfterGetSystemId(int sysId)
        {
            lblSys.Text = "平台：" + SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(sysId));
        }

        public void AfterCommit(Exception ex, bool suc)
        {
            if (ex != null) MessageBox.Show(this, "拒绝退款失败：" + ex.Message);
            else if (!suc) MessageBox.Show(this, "请填写拒绝理由（只有等待卖家处理的退款可以拒绝）");
            else
            {
                MessageBox.Show(this, chkUpload.Checked ? "已拒绝退款，并加入上传任务" : "已拒绝退款");
                Close();
            }
        }
    }
}
