using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using NetShopEngine;

namespace NetShop.Client.View
{
    /// <summary>
    /// The upload browser: sends the started tasks one after another through the upload engine,
    /// each ending sent (3) or failed (4) with its message; turned to manual work, the tasks not
    /// sent yet wait for the user; stopped, none not sent yet is sent. The browser shows no page
    /// here, so a waiting task can only be stopped.
    /// </summary>
    public class UploadOnlineForm : Form, IUploadOnlineView
    {
        private readonly UploadOnlinePresenter presenter;
        private readonly MyWebBrowser browser = new MyWebBrowser { Dock = DockStyle.Fill };
        private readonly ListBox lstLog = new ListBox { Dock = DockStyle.Bottom, Height = 160 };
        private readonly Label lblState = new Label { AutoSize = true };
        private readonly Button btnManual = new Button { Text = "手动操作", AutoSize = true, Enabled = false };
        private readonly Queue<int> taskIds;
        private int current;
        private bool running;
        private bool manual;

        public UploadOnlineForm(IEnumerable<int> taskIds)
        {
            presenter = new UploadOnlinePresenter(this);
            this.taskIds = new Queue<int>(taskIds);
            Text = "上传";
            Width = 800;
            Height = 560;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            Button btnStop = new Button { Text = "停止", AutoSize = true };
            btnManual.Click += (s, e) =>
            {
                manual = true;
                presenter.OnManualOpe();
            };
            btnStop.Click += (s, e) => presenter.OnStopUpload();
            top.Controls.Add(btnManual);
            top.Controls.Add(btnStop);
            top.Controls.Add(lblState);
            Controls.Add(browser);
            Controls.Add(lstLog);
            Controls.Add(top);
            Shown += (s, e) => Next();
            FormClosing += (s, e) =>
            {
                if (running)
                {
                    e.Cancel = true;
                    MessageBox.Show(this, "请先停止上传", Text);
                }
            };
        }

        private void Next()
        {
            if (taskIds.Count == 0)
            {
                lblState.Text = "上传结束";
                return;
            }
            current = taskIds.Dequeue();
            running = true;
            lblState.Text = "正在上传任务" + current;
            presenter.OnUploadOnline(new UploadOnlineDTO { TaskId = current, WB = browser });
        }

        public void AfterUpload(bool isSuc, string errMsg)
        {
            BeginInvoke((Action)(() =>
            {
                running = false;
                bool stopped = !isSuc && errMsg == null;
                lstLog.Items.Add("任务" + current + (isSuc ? " 上传成功" : stopped ? " 已停止" : " 上传失败: " + errMsg));
                if (stopped)
                {
                    taskIds.Clear();
                }
                Next();
            }));
        }

        public void AutoExcSateChange(bool autoExcState)
        {
            BeginInvoke((Action)(() =>
            {
                btnManual.Enabled = autoExcState;
                // false is told at the end of every task too: only manual work waits for the user
                if (autoExcState || manual)
                {
                    lblState.Text = autoExcState ? "正在自动上传任务" + current : "任务" + current + " 等待手动操作";
                }
            }));
        }
    }
}
