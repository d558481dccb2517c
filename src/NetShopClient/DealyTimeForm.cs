/*
 * Loads an order's delay data through DealyTimePresenter when the form is built, then saves the
 * chosen number of days with an upload flag. The dto field set by AfterLoad is the object the save
 * button fills and sends, and AfterCommit reads its ReceiveEndTime afterwards.
 */
using System;
using System.Data;
using System.Windows.Forms;
using CommonUtil;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Gives the buyer of a sent order more days before the receipt is taken as confirmed.
    /// </summary>
    public class DealyTimeForm : Form, IDealyTimeView
    {
        private readonly DealyTimePresenter presenter;
        private readonly Label lblInfo = new Label { Dock = DockStyle.Top, Height = 50 };
        private readonly ComboBox cboDays = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
        private readonly CheckBox chkUpload = new CheckBox { Text = "保存后上传到网店", AutoSize = true, Checked = true };
        /// <summary>
        /// This stays null until AfterLoad runs. The save button writes DelayDays into it and
        /// passes this same object to OnCommit.
        /// </summary>
        private DealyTimeDTO dto;

        public DealyTimeForm(int orderId)
        {
            presenter = new DealyTimePresenter(this);
            Text = "延长收货时间";
            Width = 420;
            Height = 180;
            StartPosition = FormStartPosition.CenterParent;
            Button btnSave = new Button { Text = "保存", AutoSize = true };
            // The days come from the bound value column of cboDays, and the upload flag is read at
            // click time.
            btnSave.Click += (s, e) => { dto.DelayDays = DataConvert.ToInt(cboDays.SelectedValue); presenter.OnCommit(dto, chkUpload.Checked); };
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Fill };
            bottom.Controls.AddRange(new Control[] { new Label { Text = "延长", AutoSize = true }, cboDays, chkUpload, btnSave });
            Controls.Add(bottom);
            Controls.Add(lblInfo);
            presenter.OnLoad(new DealyTimeDTO { OrderId = orderId });
        }

        public void AfterLoad(DealyTimeDTO dto, Exception ex)
        {
            this.dto = dto;
            // The label is filled even when ex is set, and then the error is shown.
            lblInfo.Text = "订单：" + dto.OrderCode + "  买家：" + dto.BuyerNick + Environment.NewLine + "确认收货截止：" + dto.ReceiveEndTime;
            if (ex != null) MessageBox.Show(this, "获取延迟天数出现异常：" + ex.Message);
        }

        public void Initial(DataTable dtDays, DealyTimeDTO dto, Exception ex)
        {
            // A null table leaves the days list empty.
            if (dtDays == null) return;
            U.Bind(cboDays, dtDays, "name", "value");
        }

        public void AfterCommit(Exception ex, bool suc)
        {
            if (ex != null) MessageBox.Show(this, "保存延长收货时间信息失败：" + ex.Message);
            else if (!suc) MessageBox.Show(this, "只有等待买家确认收货的订单可以延长收货时间");
            else
            {
                // The deadline shown is read from the dto sent to OnCommit, not fetched again.
                MessageBox.Show(this, "确认收货截止延至：" + dto.ReceiveEndTime);
                Close();
            }
        }
    }
}
