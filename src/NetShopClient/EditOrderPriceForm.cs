/*
 * Changes an order's price through a presenter: the constructor asks it to load the order by id,
 * the presenter hands back the order DTO and its product table through AfterLoad, and Save sends
 * that same DTO and table, edited in place, back through OnCommmit. The form holds the DTO and
 * table between these calls, so Save relies on AfterLoad having run first. AfterCommit reports an
 * exception, a refusal or success, and closes the form only on success.
 */
using System;
using System.Data;
using System.Windows.Forms;
using CommonUtil;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;

namespace NetShop.Client.View
{
    /// <summary>
    /// Changes the price of an order not paid yet: each product's adjustment and the postage.
    /// </summary>
    public class EditOrderPriceForm : Form, IEditOrderPriceView
    {
        private readonly EditOrderPricePresenter presenter;
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };
        private readonly TextBox txtPostFee = new TextBox { Width = 80 };
        private readonly Label lblPayment = new Label { AutoSize = true };
        private readonly CheckBox chkUpload = new CheckBox { Text = "保存后上传到网店", AutoSize = true, Checked = true };
        private EditOrderPriceDTO dto;
        private DataTable products;

        public EditOrderPriceForm(int orderId)
        {
            presenter = new EditOrderPricePresenter(this);
            Text = "修改价格";
            Width = 700;
            Height = 360;
            StartPosition = FormStartPosition.CenterParent;
            Button btnSave = new Button { Text = "保存", AutoSize = true };
            // EndEdit pushes a cell still being edited into the bound table before it is sent; the
            // postage text goes through DataConvert.ToDecimal into the DTO, and the upload box's
            // state is passed as the third argument.
            btnSave.Click += (s, e) => { grid.EndEdit(); dto.PostFee = DataConvert.ToDecimal(txtPostFee.Text); presenter.OnCommmit(dto, products, chkUpload.Checked); };
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.AddRange(new Control[] { new Label { Text = "运费", AutoSize = true }, txtPostFee, lblPayment, chkUpload, btnSave });
            grid.DataBindingComplete += (s, e) => grid.Columns["curAdjustFee"].HeaderText = "调价(可改)";
            Controls.Add(grid);
            Controls.Add(bottom);
            presenter.OnLoad(new EditOrderPriceDTO { OrderId = orderId });
        }

        public void AfterLoad(EditOrderPriceDTO dto, DataTable dt)
        {
            this.dto = dto;
            products = dt;
            Text = "修改价格 - " + dto.OrderCode + " " + dto.BuyerNick;
            txtPostFee.Text = dto.PostFee.ToString("0.00");
            lblPayment.Text = "实收款：" + dto.Payment.ToString("0.00");
            // Every column but curAdjustFee is made read-only on the table itself, so the
            // adjustment is the only value the grid lets the user change.
            foreach (DataColumn c in dt.Columns) c.ReadOnly = c.ColumnName != "curAdjustFee";
            grid.DataSource = dt;
        }

        public void AfterCommit(Exception ex, bool suc)
        {
            if (ex != null) MessageBox.Show(this, "保存修改价格信息失败：" + ex.Message);
            else if (!suc) MessageBox.Show(this, "买家已付款，不能再修改价格");
            else
            {
                // Payment is read from the held DTO, the same object that was passed to OnCommmit.
                MessageBox.Show(this, "已保存，实收款：" + dto.Payment.ToString("0.00"));
                Close();
            }
        }
    }
}
