/*
 * Shows a refund's earlier messages and lets the seller add one, using the info box, system label
 * and upload checkbox of RefundBaseForm. The constructor asks RefundMessagePresenter to load the
 * refund, and AfterLoad receives the result. If ShowRefund accepts it, AfterLoad fills the grid
 * and the message box. The button hands the typed text and the upload choice to the presenter. On
 * success, AfterCommit loads the same refund again so the new message shows in the grid.
 */
using System;
using System.Windows.Forms;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;

namespace NetShop.Client.View
{
    /// <summary>
    /// The seller's messages to the buyer of a refund, and a new one.
    /// </summary>
    public class RefundMessageForm : RefundBaseForm, IRefundMessageView
    {
        private readonly RefundMessagePresenter presenter;
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        private readonly TextBox txtMessage = new TextBox { Width = 300 };
        /// <summary>
        /// Kept so AfterCommit can reload the same refund, because the load DTO is built from this
        /// id alone.
        /// </summary>
        private readonly int refundmentId;

        public RefundMessageForm(int refundmentId) : base("退款留言", 560, 360, 60, "上传到网店")
        {
            this.refundmentId = refundmentId;
            presenter = new RefundMessagePresenter(this);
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
            // When ShowRefund returns false, the grid and text box keep their previous contents.
            if (!ShowRefund(ex, "留言", dto.RefundCode, dto.OrderCode, dto.BuyerNick, dto.RefundFee, dto.Reason)) return;
            grid.DataSource = dto.Messages;
            txtMessage.Text = dto.Message;
            // Comes last because the shop id is only known from the loaded DTO.
            presenter.getSystemId(dto.ShopId);
        }

        public void AfterCommit(Exception ex, bool suc)
        {
            if (ShowCommit(ex, suc, "保存留言", "请填写留言内容", "留言已保存"))
            {
                presenter.OnLoad(new RefundMessageDTO { RefundmentId = refundmentId });
            }
        }
    }
}
