/*
 * Saves one remark text for every order given, optionally adding an upload to the shops, under a
 * progress window; the form closes only after a successful save.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using NetShop.Client.Controller;
using NetShop.Client.DTO;

namespace NetShop.Client.View
{
    /// <summary>
    /// One remark for the chosen orders, uploaded to the shops on demand.
    /// </summary>
    public class OrderBatchRemarkForm : Form
    {
        private readonly OrderBatchRemarkController controller = new OrderBatchRemarkController();
        private readonly TextBox txtRemark = new TextBox { Dock = DockStyle.Fill, Multiline = true };
        private readonly CheckBox chkUpload = new CheckBox { Text = "保存后上传到网店", AutoSize = true, Checked = true };
        private readonly List<DataRow> orders;

        public OrderBatchRemarkForm(List<DataRow> orders)
        {
            this.orders = orders;
            Text = "批量备注 - " + orders.Count + "个订单";
            Width = 480;
            Height = 260;
            StartPosition = FormStartPosition.CenterParent;
            Button btnSave = new Button { Text = "保存", AutoSize = true };
            btnSave.Click += (s, e) => Commit();
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.Add(chkUpload);
            bottom.Controls.Add(btnSave);
            Controls.Add(txtRemark);
            Controls.Add(bottom);
        }

        private void Commit()
        {
            OrderBatchRemarkDTO dto = new OrderBatchRemarkDTO { Orders = orders, Remark = txtRemark.Text };
            controller.ExcCode = "OnCommit";
            controller.ExcName = "批量备注";
            controller.ExcText = "正在保存订单备注...";
            // The controller's OnCommit receives the DTO and the upload flag.
            NetShop.Common.ExcResult r = ProgressForm.Run(this, controller, new object[] { dto, chkUpload.Checked });
            if (!r.ExcSuc)
            {
                // A failure without an exception still shows the message, just without detail, and
                // keeps the form open for another try.
                MessageBox.Show(this, "保存订单备注失败：" + (r.Ex == null ? "" : r.Ex.Message), Text);
                return;
            }
            MessageBox.Show(this, chkUpload.Checked ? "已保存，并加入上传任务" : "已保存", Text);
            Close();
        }
    }
}
