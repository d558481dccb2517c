using System;
using System.Windows.Forms;
using CommonUtil;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using NetShopEngine;

namespace NetShop.Client.View
{
    /// <summary>
    /// Agrees to a refund; when the buyer has the goods, the address they go back to is chosen.
    /// </summary>
    public class RefundOperationForm : Form, IRefundOperationView
    {
        private readonly RefundOperationPresenter presenter;
        private readonly TextBox txtInfo = new TextBox { Dock = DockStyle.Top, Multiline = true, ReadOnly = true, Height = 70 };
        private readonly ComboBox cboAddress = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        private readonly Label lblAddress = new Label { AutoSize = true };
        private readonly Label lblSys = new Label { AutoSize = true };
        private readonly TextBox txtMessage = new TextBox { Width = 300 };
        private readonly CheckBox chkUpload = new CheckBox { Text = "保存后上传到网店", AutoSize = true, Checked = true };
        private RefundOperationDTO dto;

        public RefundOperationForm(int refundmentId)
        {
            presenter = new RefundOperationPresenter(this);
            Text = "同意退款";
            Width = 560;
            Height = 280;
            StartPosition = FormStartPosition.CenterParent;
            Button btnSave = new Button { Text = "同意退款", AutoSize = true };
            btnSave.Click += (s, e) => Save();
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
            if (ex != null)
            {
                MessageBox.Show(this, "获取退款信息出现异常：" + ex.Message);
                return;
            }
            txtInfo.Text = "退款编号：" + dto.RefundCode + "  订单：" + dto.OrderCode + "  买家：" + dto.BuyerNick + Environment.NewLine
                + "退款金额：" + dto.RefundFee + "  退款原因：" + dto.Reason + Environment.NewLine
                + (dto.GoodsStatus == 1 ? "买家已收到货，同意后等待买家按退货地址退货" : "同意后退款成功");
            cboAddress.DisplayMember = "contact";
            cboAddress.ValueMember = "id";
            cboAddress.DataSource = dto.Addresses;
            if (dto.DeliveryAddressId > 0) cboAddress.SelectedValue = dto.DeliveryAddressId;
            txtMessage.Text = dto.Message;
            presenter.getSystemId(dto.ShopId);
        }

        public void AfterGetSystemId(int sysId)
        {
            lblSys.Text = "平台：" + SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(sysId));
        }

        private void Save()
        {
            dto.DeliveryAddressId = DataConvert.ToInt(cboAddress.SelectedValue);
            dto.Message = txtMessage.Text;
            presenter.OnCommit(dto, chkUpload.Checked);
        }

        public void AfterCommit(Exception ex, bool suc)
        {
            if (ex != null) MessageBox.Show(this, "同意退款失败：" + ex.Message);
            else if (!suc) MessageBox.Show(this, "这个退款现在不能同意，或者买家需要退货但没有选择退货地址");
            else
            {
                MessageBox.Show(this, chkUpload.Checked ? "已同意退款，并加入上传任务" : "已同意退款");
                Close();
            }
        }
    }
}
