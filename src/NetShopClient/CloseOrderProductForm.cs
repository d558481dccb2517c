/*
 * Closes an order, or some of its products, through the presenter. The constructor asks the
 * presenter to load the order. AfterLoad then stores the DTO, shows the products and fills the
 * reasons. Commit sends that DTO with the chosen reason, the selected product ids and the two
 * check boxes, and the result comes back in AfterCommit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Closes the trade of an order not paid yet, or of the chosen products of it.
    /// </summary>
    public class CloseOrderProductForm : Form, ICloseOrderProductView
    {
        private readonly CloseOrderProductPresenter presenter;
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private readonly ComboBox cboReason = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 };
        /// <summary>
        /// Checked by default, so the whole order is closed unless the user clears it.
        /// </summary>
        private readonly CheckBox chkAll = new CheckBox { Text = "关闭整个订单", AutoSize = true, Checked = true };
        private readonly CheckBox chkUpload = new CheckBox { Text = "保存后上传到网店", AutoSize = true, Checked = true };
        /// <summary>
        /// Set only in AfterLoad. Commit writes the reason into it before handing it to the
        /// presenter.
        /// </summary>
        private CloseOrderProductDTO dto;

        public CloseOrderProductForm(int orderId)
        {
            presenter = new CloseOrderProductPresenter(this);
            Width = 680;
            Height = 340;
            StartPosition = FormStartPosition.CenterParent;
            Button btnSave = new Button { Text = "关闭交易", AutoSize = true };
            btnSave.Click += (s, e) => Commit();
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.AddRange(new Control[] { new Label { Text = "关闭原因", AutoSize = true }, cboReason, chkAll, chkUpload, btnSave });
            Controls.Add(grid);
            Controls.Add(bottom);
            // The load is started in the constructor, before the form is shown, so dto is normally
            // set before the button can be clicked.
            presenter.OnLoad(new CloseOrderProductDTO { OrderId = orderId });
        }

        private void Commit()
        {
            // The reason sent is the text of the chosen entry, not its bound value.
            dto.Reason = cboReason.Text;
            // Ids of the selected product rows. This list may be empty when the whole order is
            // closed.
            List<int> ids = grid.SelectedRows.Cast<DataGridViewRow>().Select(r => DataConvert.ToInt(((DataRowView)r.DataBoundItem).Row["id"])).ToList();
            presenter.OnCommmit(dto, ids, chkAll.Checked, chkUpload.Checked);
        }

        public void AfterLoad(CloseOrderProductDTO dto, DataTable orderTraderProduct, DataTable orderProduct, DataTable dtReason, Exception ex)
        {
            this.dto = dto;
            // The title shows the order code, the buyer and the payment from the loaded DTO.
            Text = "关闭交易 - " + dto.OrderCode + " " + dto.BuyerNick + " 实收款 " + dto.Payment;
            grid.DataSource = orderTraderProduct;
            // The grid and title are filled before any load error is shown.
            if (ex != null) MessageBox.Show(this, ex.Message);
            U.Bind(cboReason, dtReason, "name", "value");
        }

        public void AfterCommit(Exception ex, bool suc)
        {
            if (ex != null) MessageBox.Show(this, "关闭交易操作保存失败：" + ex.Message);
            else if (!suc) MessageBox.Show(this, "只有等待买家付款的订单可以关闭");
            else
            {
                MessageBox.Show(this, "已关闭");
                Close();
            }
        }
    }
}
