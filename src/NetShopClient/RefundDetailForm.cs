/*
 * Shows one refund as the IRefundDetailView of RefundDetailPresenter. Bind asks the presenter for
 * the refund's remark data and its products. BindRefundRemark keeps the returned DataSet for the
 * next remark save and passes the refundment row to SetRefundmentDetail. SetRefundmentInfo sets
 * the summary and the orderId that the link button uses. Bind runs when the form is built and
 * again after each child dialog or remark save, so the display follows any change.
 */
using System;
using System.Data;
using System.Windows.Forms;
using CommonUtil;
using NetShopClientIView;
using NetShopClientPresenter;

namespace NetShop.Client.View
{
    /// <summary>
    /// A refund in detail: its state, its products and the local remark; agreeing, refusing and
    /// messages open from here.
    /// </summary>
    public class RefundDetailForm : Form, IRefundDetailView
    {
        private readonly RefundDetailPresenter presenter;
        private readonly int refundmentId;
        private readonly TextBox txtInfo = new TextBox { Dock = DockStyle.Top, Multiline = true, ReadOnly = true, Height = 90 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private readonly TextBox txtRemark = new TextBox { Width = 260 };
        /// <summary>
        /// The DataSet from the last BindRefundRemark. It is passed back when the remark is saved
        /// and stays null until the first bind.
        /// </summary>
        private DataSet refundAndOperation;
        /// <summary>
        /// Stays 0 until SetRefundmentInfo sets it from bill_order_id.
        /// </summary>
        private int orderId;

        public RefundDetailForm(int refundmentId)
        {
            this.refundmentId = refundmentId;
            // The presenter must exist before Bind runs at the end of the constructor, and it is
            // given this form as its view.
            presenter = new RefundDetailPresenter(this);
            Text = "退款详情";
            Width = 860;
            Height = 480;
            StartPosition = FormStartPosition.CenterParent;
            Button btnRemark = new Button { Text = "保存备注", AutoSize = true };
            Button btnAgree = new Button { Text = "同意退款", AutoSize = true };
            Button btnRefuse = new Button { Text = "拒绝退款", AutoSize = true };
            Button btnMessage = new Button { Text = "留言", AutoSize = true };
            Button btnUrl = new Button { Text = "商品链接", AutoSize = true };
            btnRemark.Click += (s, e) => SaveRemark();
            btnAgree.Click += (s, e) => Open(new RefundOperationForm(refundmentId));
            btnRefuse.Click += (s, e) => Open(new RefusalRefundForm(refundmentId));
            btnMessage.Click += (s, e) => Open(new RefundMessageForm(refundmentId));
            // The link is asked for the selected product's productGUID and nothing happens when no
            // row is selected.
            btnUrl.Click += (s, e) => { if (grid.CurrentRow != null) presenter.GetUrl(orderId, DataConvert.ToString(((DataRowView)grid.CurrentRow.DataBoundItem).Row["productGUID"])); };
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.AddRange(new Control[] { new Label { Text = "备注", AutoSize = true }, txtRemark, btnRemark, btnAgree, btnRefuse, btnMessage, btnUrl });
            // The image column is created when data binds, so its NullValue is set afterwards. A
            // null NullValue shows empty image cells as blank instead of the default missing-image
            // icon.
            grid.DataBindingComplete += (s, e) => { if (grid.Columns.Contains("firstImg")) grid.Columns["firstImg"].DefaultCellStyle.NullValue = null; };
            // The arguments pair each column name with its header text.
            GridHeaders.Apply(grid, "firstImg", "图片", "productName", "商品", "productSellProperty", "属性", "price", "单价", "nums", "数量", "curTotalPrice", "实收款", "statename", "状态");
            Controls.Add(grid);
            Controls.Add(txtInfo);
            Controls.Add(bottom);
            // Binding in the constructor fills the grid and summary before the form is shown.
            Bind();
        }

        private void Bind()
        {
            presenter.BindNotUploadRefundRemark(refundmentId);
            presenter.BindRefundProductsByRefundmentId(refundmentId);
        }

        private void Open(Form f)
        {
            // The dialog is disposed when it closes, and the refund is reloaded whatever its
            // result was.
            using (f) f.ShowDialog(this);
            Bind();
        }

        private void SaveRemark()
        {
            try
            {
                // A failing presenter call shows its message instead of the saved notice. Bind
                // runs in both cases.
                presenter.EditOrSendRemark(refundAndOperation, txtRemark.Text);
                MessageBox.Show(this, "备注已保存");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message);
            }
            Bind();
        }

        public void BindRefundProducts(DataTable dt)
        {
            grid.DataSource = dt;
        }

        public void BindRefundRemark(DataSet ds)
        {
            refundAndOperation = ds;
            DataTable operation = ds.Tables["refund_operation"];
            // The remark is shown only when there is exactly one operation row; none or several
            // leave the box empty.
            txtRemark.Text = operation.Rows.Count == 1 ? DataConvert.ToString(operation.Rows[0]["remark"]) : "";
            DataTable refundment = ds.Tables["refundment"];
            // With no refundment row, the summary and orderId keep their earlier values.
            if (refundment.Rows.Count > 0) presenter.SetRefundmentDetail(refundment.DefaultView[0]);
        }

        public void SetRefundmentInfo(DataRowView row)
        {
            // orderId is taken from bill_order_id so the link button can find this refund's order.
            orderId = DataConvert.ToInt(row["bill_order_id"]);
            txtInfo.Text = "退款编号：" + row["refundCode"] + "  订单：" + row["orderCode"] + "  买家：" + row["buyer"] + Environment.NewLine
                + "退款状态：" + row["refundStateName"] + "  货物状态：" + row["goodsStatusName"] + Environment.NewLine
                + "退款金额：" + row["refundFee"] + "  退款原因：" + row["reason"] + "  申请时间：" + row["createTime"];
        }

        public void AfterGetUrl(string url)
        {
            MessageBox.Show(this, url, "商品链接");
        }
    }
}
