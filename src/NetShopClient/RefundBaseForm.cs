using System;
using System.Windows.Forms;
using NetShopEngine;

namespace NetShop.Client.View
{
    /// <summary>
    /// What the refund screens (message, refusal, agreement) share: the refund's summary on top,
    /// its platform, the choice to upload what is saved, and telling how loading and saving went.
    /// </summary>
    public abstract class RefundBaseForm : Form
    {
        protected readonly TextBox txtInfo = new TextBox { Dock = DockStyle.Top, Multiline = true, ReadOnly = true };
        protected readonly Label lblSys = new Label { AutoSize = true };
        protected readonly CheckBox chkUpload;

        protected RefundBaseForm(string text, int width, int height, int infoHeight, string uploadText)
        {
            Text = text;
            Width = width;
            Height = height;
            StartPosition = FormStartPosition.CenterParent;
            txtInfo.Height = infoHeight;
            chkUpload = new CheckBox { Text = uploadText, AutoSize = true, Checked = true };
        }

        /// <summary>
        /// The refund's summary, with the line more when given; false, after telling so, when
        /// loading (of what) failed.
        /// </summary>
        protected bool ShowRefund(Exception ex, string what, string refundCode, string orderCode, string buyerNick, decimal refundFee, string reason, string more = null)
        {
            if (ex != null)
            {
                MessageBox.Show(this, "获取" + what + "信息出现异常：" + ex.Message);
                return false;
            }
            txtInfo.Text = "退款编号：" + refundCode + "  订单：" + orderCode + "  买家：" + buyerNick + Environment.NewLine
                + "退款金额：" + refundFee + "  退款原因：" + reason + (more == null ? "" : Environment.NewLine + more);
            return true;
        }

        public void AfterGetSystemId(int sysId)
        {
            lblSys.Text = "平台：" + SysInfoGetter.GetSysNameByEnum(SysInfoGetter.GetSysInfo(sysId));
        }

        /// <summary>
        /// Tells how saving went: the job (failed) failed, the presenter refused it, or it is done
        /// (and went into the upload tasks when chosen); true when done.
        /// </summary>
        protected bool ShowCommit(Exception ex, bool suc, string failed, string refused, string done)
        {
            if (ex != null) MessageBox.Show(this, failed + "失败：" + ex.Message);
            else if (!suc) MessageBox.Show(this, refused);
            else
            {
                MessageBox.Show(this, chkUpload.Checked ? done + "，并加入上传任务" : done);
                return true;
            }
            return false;
        }
    }
}
