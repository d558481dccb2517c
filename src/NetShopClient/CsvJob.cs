using System;
using System.ComponentModel;
using System.Windows.Forms;
using NetShop.Client.Controller;

namespace NetShop.Client.View
{
    /// <summary>
    /// What the CSV screens (export, import) share: a controller's job run by a BackgroundWorker,
    /// its progress bar and message line, the start, cancel and close buttons, and the form kept
    /// open while the job runs.
    /// </summary>
    internal class CsvJob
    {
        private readonly Form form;
        private readonly string name;
        private readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Fill };
        private readonly Label lblInfo = new Label { Dock = DockStyle.Fill, AutoSize = true };
        private readonly Button btnStart;
        private readonly Button btnCancel = new Button { Text = "取消", AutoSize = true, Enabled = false };
        private BackgroundWorker worker;

        /// <summary>
        /// name is the job's (导出, 导入) and its start button's text; start is the button's click.
        /// </summary>
        public CsvJob(Form form, string name, Action start)
        {
            this.form = form;
            this.name = name;
            btnStart = new Button { Text = name, AutoSize = true };
            btnStart.Click += (s, e) => start();
            btnCancel.Click += (s, e) => worker.CancelAsync();
            form.FormClosing += (s, e) => e.Cancel = worker != null && worker.IsBusy;
        }

        /// <summary>
        /// 进度 and the bar at the row, the message line below it, then the buttons.
        /// </summary>
        public void AddTo(TableLayoutPanel panel, int row)
        {
            panel.Controls.Add(new Label { Text = "进度", AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            panel.Controls.Add(bar, 1, row);
            panel.Controls.Add(lblInfo, 1, row + 1);
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.Add(btnStart);
            buttons.Controls.Add(btnCancel);
            Button btnClose = new Button { Text = "关闭", AutoSize = true, DialogResult = DialogResult.Cancel };
            buttons.Controls.Add(btnClose);
            form.CancelButton = btnClose;
            panel.Controls.Add(buttons, 1, row + 2);
        }

        /// <summary>
        /// Runs the work; with showState the text each progress step carries goes to the message line.
        /// </summary>
        public void Run(DoWorkEventHandler work, bool showState)
        {
            worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            worker.DoWork += work;
            worker.ProgressChanged += (s, e) =>
            {
                bar.Value = Math.Min(bar.Maximum, e.ProgressPercentage);
                if (showState) lblInfo.Text = Convert.ToString(e.UserState);
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                btnStart.Enabled = true;
                btnCancel.Enabled = false;
                if (e.Cancelled) lblInfo.Text = name + "已取消";
            };
            bar.Value = 0;
            btnStart.Enabled = false;
            btnCancel.Enabled = true;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// A message of the controller (from any thread): the number of steps, or a text for the
        /// message line, with the number of products when withCount and it has one.
        /// </summary>
        public void Show(MessageEventArgs e, bool withCount)
        {
            form.BeginInvoke(new Action(() =>
            {
                if (e.maxProgress >= 0)
                {
                    bar.Maximum = Math.Max(1, e.maxProgress);
                    return;
                }
                lblInfo.Text = e.message + (!withCount || e.successCount == null ? "" : "（" + e.successCount + "个商品）");
            }));
        }
    }
}
