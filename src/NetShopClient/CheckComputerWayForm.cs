/*
 * Runs the computer check through the controller on a BackgroundWorker and shows its progress. The
 * controller raises MessageSend for each step and MessageCompletedSend at the end. Both are
 * marshalled to the UI thread and redraw the list, the progress bar and the status label. The
 * start button stays disabled until the worker reports completion.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using NetShop.Client.Controller;

namespace NetShop.Client.View
{
    /// <summary>
    /// The check of this computer: each finding as it comes, then the whole result.
    /// </summary>
    public class CheckComputerWayForm : Form
    {
        private readonly CheckComputerWayController controller = new CheckComputerWayController();
        private readonly ListBox lstResult = new ListBox { Dock = DockStyle.Fill };
        private readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Top };
        private readonly Label lblStep = new Label { Dock = DockStyle.Top, Height = 24 };
        private readonly Button btnStart = new Button { Text = "开始体检", Dock = DockStyle.Bottom };

        public CheckComputerWayForm()
        {
            Text = "电脑体检";
            Width = 560;
            Height = 360;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(lstResult);
            Controls.Add(lblStep);
            Controls.Add(bar);
            Controls.Add(btnStart);
            // BeginInvoke posts the update to the form's UI thread, so the controls are touched
            // only there, whichever thread raises the event.
            controller.MessageSend += (s, e) => BeginInvoke((Action)(() => Show(e, false)));
            controller.MessageCompletedSend += (s, e) => BeginInvoke((Action)(() => Show(e, true)));
            btnStart.Click += (s, e) => Start();
        }

        private void Start()
        {
            // Disabled so a second run cannot start while one is in progress.
            btnStart.Enabled = false;
            lstResult.Items.Clear();
            controller.setNumCount(0);
            BackgroundWorker worker = new BackgroundWorker();
            // The only completion handling. It re-enables the button and shows the error message
            // if the run failed.
            worker.RunWorkerCompleted += (s, e) =>
            {
                btnStart.Enabled = true;
                if (e.Error != null) lblStep.Text = "体检失败: " + e.Error.Message;
            };
            // The controller drives the worker. The form only listens for its completion and for
            // the controller's events.
            controller.MyComputerCheck(worker);
        }

        private void Show(NewEventArgs e, bool completed)
        {
            // Each message rebuilds the whole list from the lists it carries.
            lstResult.Items.Clear();
            for (int i = 0; i < e.ComputerCheckStr.Count; i++)
            {
                // ComputerCheckOk is read by the same index as ComputerCheckStr, so the two lists
                // must be the same length.
                lstResult.Items.Add((e.ComputerCheckOk[i] ? "[正常] " : "[建议] ") + e.ComputerCheckStr[i]);
            }
            // The progress number is a fraction scaled to percent and capped at 100. For example,
            // 0.45 gives 45.
            bar.Value = completed ? 100 : (int)Math.Min(100, e.ComputerCheckProgressNum * 100);
            lblStep.Text = completed ? "体检完成" : e.ComputerCheckName + "  问题数: " + e.ComputerCheckError;
        }
    }
}
