/*
 * Lets the seller refuse a refund with a written reason. The presenter loads the refund into
 * AfterLoad, which keeps the DTO and fills the reason box. The button copies the edited reason
 * into that DTO and commits it with the upload choice. AfterCommit closes the form once ShowCommit
 * reports success.
 */
using System;
using System.Windows.Forms;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;

namespace NetShop.Client.View
{
    /// <summary>
    /// Refuses a refund with the seller's reason.
    /// </summary>
    public class RefusalRefundForm : RefundBaseForm, IRefusalRefundView
    {
        private readonly RefusalRefundPresenter presenter;
        private readonly TextBox txtReason = new TextBox { Width = 320 };
        /// <summary>
        /// Kept from AfterLoad, so the commit sends the loaded refund with only RefuseReason
        /// changed.
        /// </summary>
        private RefusalRefundDTO dto;

        public RefusalRefundForm(int refundmentId) : base("拒绝退款", 520, 220, 60, "保存后上传到网店")
        {
            presenter = new RefusalRefundPresenter(this);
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
            if (!ShowRefund(ex, "退款", dto.RefundCode, dto.OrderCode, dto.BuyerNick, dto.RefundFee, dto.Reason)) return;
            txtReason.Text = dto.RefuseReason;
            presenter.getSystemId(dto.ShopId);
        }

        public void AfterCommit(Exception ex, bool suc)
        {
            // The failure text says the reason must be filled in, and that only refunds waiting
            // for the seller can be refused.
            if (ShowCommit(ex, suc, "拒绝退款", "请填写拒绝理由（只有等待卖家处理的退款可以拒绝）", "已拒绝退款")) Close();
        }
    }
}
