/*
 * Shows one order's remark above a grid of its products and saves the edited remark, optionally
 * adding an upload to the shop. The constructor loads the order through the controller into dto
 * and the products table. The grid's double-click uses dto's shop id to ask the controller for a
 * product's web address. Commit writes the text back into dto and hands dto to the controller.
 */
using System;
using System.Data;
using System.Windows.Forms;
using NetShop.Client.Controller;
using NetShop.Client.DTO;

namespace NetShop.Client.View
{
    /// <summary>
    /// The seller's remark on one order, uploaded to the shop on demand.
    /// </summary>
    public class OrderRemarkForm : Form
    {
        private readonly OrderRemarkController controller = new OrderRemarkController();
        private readonly TextBox txtRemark = new TextBox { Dock = DockStyle.Top, Multiline = true, Height = 80 };
        private readonly CheckBox chkUpload = new CheckBox { Text = "保存后上传到网店", AutoSize = true, Checked = true };
        private OrderRemarkDTO dto;

        public OrderRemarkForm(int orderId)
        {
            Width = 600;
            Height = 380;
            StartPosition = FormStartPosition.CenterParent;
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            grid.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex < 0) return;
                string url = null;
                // Double-clicking a header gives RowIndex -1, which returns above. The row's
                // productGUID and the order's shop id pick the address that GetUrl writes into
                // url.
                controller.GetUrl(dto.ShopId, Convert.ToString(((DataTable)grid.DataSource).Rows[e.RowIndex]["productGUID"]), ref url);
                MessageBox.Show(this, url, "商品网址");
            };
            Button btnSave = new Button { Text = "保存", AutoSize = true };
            btnSave.Click += (s, e) => Commit();
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.Add(chkUpload);
            bottom.Controls.Add(btnSave);
            Controls.Add(grid);
            Controls.Add(txtRemark);
            Controls.Add(bottom);
            DataTable products = null;
            // This must run before the lines below read dto, since OnLoad fills it.
            controller.OnLoad(new OrderRemarkDTO { OrderId = orderId }, ref dto, ref products);
            Text = "订单备注 - " + dto.OrderCode + " " + dto.BuyerNick;
            txtRemark.Text = dto.Remark;
            grid.DataSource = products;
        }

        private void Commit()
        {
            dto.Remark = txtRemark.Text;
            Exception ex = null;
            bool saved = false;
            // An exception is reported first; if there is none, saved false is taken as an empty
            // remark. Only a successful save closes the form.
            controller.OnCommmit(dto, chkUpload.Checked, ref ex, ref saved);
            if (ex != null) MessageBox.Show(this, "保存订单备注失败：" + ex.Message);
            else if (!saved) MessageBox.Show(this, "请输入备注");
            else
            {
                MessageBox.Show(this, chkUpload.Checked ? "已保存，并加入上传任务" : "已保存");
                Close();
            }
        }
    }
}
