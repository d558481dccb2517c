/*
 * Shows one order and lets three of its fields be edited. Bind loads the order, its products and
 * its refunds in one DataSet, writes a text summary, and fills the grids and edit boxes. It runs
 * at form load, again after every save, and again after a refund window closes. Save runs one save
 * action, then rebinds and confirms.
 */
using System;
using System.Data;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;

namespace NetShop.Client.View
{
    /// <summary>
    /// One order in detail: the order, its products and refunds; the seller's message, a product's
    /// short title and the invoice title are saved here.
    /// </summary>
    public class OrderDetailForm : Form
    {
        private readonly OrderDetailController controller = new OrderDetailController();
        private readonly TextBox txtOrder = new TextBox { Dock = DockStyle.Top, Multiline = true, ReadOnly = true, Height = 130, ScrollBars = ScrollBars.Vertical };
        private readonly DataGridView gridProducts = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private readonly DataGridView gridRefunds = new DataGridView { Dock = DockStyle.Bottom, Height = 90, ReadOnly = true, AllowUserToAddRows = false };
        private readonly TextBox txtMessage = new TextBox { Width = 220 };
        private readonly TextBox txtShortTitle = new TextBox { Width = 100 };
        private readonly TextBox txtInvoice = new TextBox { Width = 160 };
        private readonly int orderId;
        /// <summary>
        /// The order's shop, set by Bind and needed when saving a product short title.
        /// </summary>
        private int shopId;

        public OrderDetailForm(int orderId)
        {
            this.orderId = orderId;
            Text = "订单详情";
            Width = 900;
            Height = 560;
            StartPosition = FormStartPosition.CenterParent;
            Button btnMessage = new Button { Text = "保存留言", AutoSize = true };
            Button btnShortTitle = new Button { Text = "保存简称", AutoSize = true };
            Button btnInvoice = new Button { Text = "保存发票抬头", AutoSize = true };
            btnMessage.Click += (s, e) => Save(() => controller.SaveMessage(new OrderSaveMessageDTO { OrderId = orderId, SellerMessage = txtMessage.Text }));
            btnShortTitle.Click += (s, e) => SaveShortTitle();
            btnInvoice.Click += (s, e) => Save(() => controller.saveInvoiceTitle(new LoginsiticsBillProDTO { BillOrderId = orderId, InvoiceTitle = txtInvoice.Text }));
            FlowLayoutPanel edit = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            edit.Controls.AddRange(new Control[] { new Label { Text = "卖家留言", AutoSize = true }, txtMessage, btnMessage,
                new Label { Text = "选中商品简称", AutoSize = true }, txtShortTitle, btnShortTitle, new Label { Text = "发票抬头", AutoSize = true }, txtInvoice, btnInvoice });
            Controls.Add(gridProducts);
            Controls.Add(gridRefunds);
            Controls.Add(edit);
            Controls.Add(txtOrder);
            // Opens the double-clicked refund and, once that window closes, reloads the whole
            // order.
            gridRefunds.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) { using (RefundDetailForm f = new RefundDetailForm(DataConvert.ToInt(((DataRowView)gridRefunds.Rows[e.RowIndex].DataBoundItem).Row["id"]))) f.ShowDialog(this); Bind(); } };
            Load += (s, e) => Bind();
        }

        private void Bind()
        {
            DataSet ds;
            // The order id goes as text. The DataSet comes back with tables order, order_product
            // and order_refundment, and the first order row is the one shown.
            controller.BindDetail(orderId.ToString(), out ds);
            DataRow o = ds.Tables["order"].Rows[0];
            shopId = DataConvert.ToInt(o["shopId"]);
            txtOrder.Text = "订单编号：" + o["orderCode"] + "    店铺：" + o["shopName"] + "    状态：" + o["orderStateName"] + Environment.NewLine
                + "买家：" + o["buyerNick"] + "    支付方式：" + o["PayAcountTypeName"] + "    实收款：" + o["payment"] + "    运费：" + o["postFee"] + Environment.NewLine
                + "收货人：" + o["receiverName"] + " " + o["receiverDistrict"] + o["receiverStreetAddress"] + " " + o["receiverMobile"] + Environment.NewLine
                + "物流：" + o["logisticsTypeName"] + " " + o["logisticsCompany"] + " " + o["logisticsNo"] + "    确认收货截止：" + o["receiveEndTime"] + Environment.NewLine
                + "买家留言：" + o["buyerMessage"] + "    备注：" + o["orderRemark"];
            txtMessage.Text = DataConvert.ToString(o["sellerMessage"]);
            DataTable products = ds.Tables["order_product"];
            // The image column is dropped before binding, so the grid does not show it.
            if (products.Columns.Contains("firstImg")) products.Columns.Remove("firstImg");
            gridProducts.DataSource = products;
            // The invoice title is read from the first product row; with no products the box keeps
            // its text.
            if (products.Rows.Count > 0) txtInvoice.Text = DataConvert.ToString(products.Rows[0]["invoiceTitle"]);
            gridRefunds.DataSource = ds.Tables["order_refundment"];
        }

        private void SaveShortTitle()
        {
            // Nothing happens without a current product row.
            if (gridProducts.CurrentRow == null) return;
            DataRow p = ((DataRowView)gridProducts.CurrentRow.DataBoundItem).Row;
            // Saves the short title for the selected product's name, within this order's shop.
            Save(() => controller.SaveShortTitle(new LoginsiticsBillProDTO { BillOrderId = orderId, ProductName = DataConvert.ToString(p["productName"]), ShortTitle = txtShortTitle.Text }, shopId));
        }

        private void Save(Action save)
        {
            // An exception from the save leaves this method before the rebind and the success
            // message.
            save();
            Bind();
            MessageBox.Show(this, "保存成功");
        }
    }
}
