/*
 * Lets the seller agree to a refund, and choose the return address when the buyer holds the goods;
 * it builds on the shared controls of RefundBaseForm. The presenter loads the refund into
 * AfterLoad. AfterLoad keeps the DTO, binds the address list and reselects any saved address. Save
 * writes the chosen address and the message into that same DTO and commits it. AfterCommit closes
 * the form only when ShowCommit reports success.
 */
using System;
using System.Windows.Forms;
using CommonUtil;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Agrees to a refund; when the buyer has the goods, the address they go back to is chosen.
    /// </summary>
    public class RefundOperationForm : RefundBaseForm, IRefundOperationView
    {
        private readonly RefundOperationPresenter presenter;
        private readonly ComboBox cboAddress = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        private readonly Label lblAddress = new Label { AutoSize = true };
        private readonly TextBox txtMessage = new TextBox { Width = 300 };
        /// <summary>
        /// Set by AfterLoad and reused by Save, so the commit carries every loaded field along with
        /// the edited ones.
        /// </summary>
        private RefundOperationDTO dto;

        public RefundOperationForm(int refundmentId) : base("同意退款", 560, 280, 70, "保存后上传到网店")
        {
            presenter = new RefundOperationPresenter(this);
            Button btnSave = new Button { Text = "同意退款", AutoSize = true };
            btnSave.Click += (s, e) => Save();
            // Shows the full address text for the selected id. When SelectedValue isn't an int,
            // for example when nothing is chosen, the label is cleared.
            cboAddress.SelectedIndexChanged += (s, e) => lblAddress.Text = cboAddress.SelectedValue is int ? presenter.getAllAddress((int)cboAddress.SelectedValue) : "";
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            panel.Controls.AddRange(new Control[] { lblSys, new Label { Text = "退货地址", AutoSize = true }, cboAddress, lblAddress,
                new Label { Text = "留言", AutoSize = true }, txtMessage, chkUpload, btnSave });
            Controls.Add(panel);
            Controls.Add(txtInfo);
            presenter.OnLoad(new RefundOperationDTO { RefundmentId = refundmentId });
        }

        public void AfterLoad(RefundOperationDTO dto, Exception ex)
        {
            this.dto = dto;
            if (!ShowRefund(ex, "退款", dto.RefundCode, dto.OrderCode, dto.BuyerNick, dto.RefundFee, dto.Reason,
                dto.GoodsStatus == 1 ? "买家已收到货，同意后等待买家按退货地址退货" : "同意后退款成功")) return;
            U.Bind(cboAddress, dto.Addresses, "contact", "id");
            // An id of 0 or less means no address was saved, so the selection made by binding
            // stays.
            if (dto.DeliveryAddressId > 0) cboAddress.SelectedValue = dto.DeliveryAddressId;
            txtMessage.Text = dto.Message;
            presenter.getSystemId(dto.ShopId);
        }

        private void Save()
        {
            // The failure text in AfterCommit names a missing return address as one reason a
            // commit can be refused.
            dto.DeliveryAddressId = DataConvert.ToInt(cboAddress.SelectedValue);
            dto.Message = txtMessage.Text;
            presenter.OnCommit(dto, chkUpload.Checked);
        }

        public void AfterCommit(Exception ex, bool suc)
        {
            if (ShowCommit(ex, suc, "同意退款", "这个退款现在不能同意，或者买家需要退货但没有选择退货地址", "已同意退款")) Close();
        }
    }
}
