/*
 * Runs a long job on a background thread while a modal dialog shows its progress. The private Run
 * starts the worker calling begin(args) and waits until the job raises InExc or the thread has
 * already ended. It then shows the dialog, whose timer polls the progress delegates and closes it
 * once InExc is false and the worker has finished. Finally it joins the worker. The two public
 * overloads adapt the two runner interfaces to the same delegates and return the runner's
 * ExcResult after the job is over.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace NetShop.Client.View
{
    /// <summary>
    /// The shared wait screen: runs a controller's or presenter's BeginExc on a worker thread and
    /// shows its progress until InExc turns false.
    /// </summary>
    public class ProgressForm : Form
    {
        private readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Top, Height = 24 };
        private readonly Label info = new Label { Dock = DockStyle.Fill };
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so the tick handler can set bar and info
        /// directly while the worker changes only the runner's state.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };

        private ProgressForm(string title, Func<bool> inExc, Func<int> cur, Func<int> max, Func<string> text, bool auto)
        {
            Text = title ?? "请稍候";
            Width = 420;
            Height = 120;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(info);
            Controls.Add(bar);
            timer.Tick += (s, e) =>
            {
                // The inExc given here also includes worker.IsAlive, so the dialog stays open
                // until the job flag is false and the thread has ended.
                if (!inExc())
                {
                    timer.Stop();
                    Close();
                    return;
                }
                // Maximum is kept at least 1. In auto mode the bar then cycles, e.g. with a
                // maximum of 3 the values go 1, 2, 3, 0, 1 and so on.
                bar.Maximum = Math.Max(1, max());
                int value = auto ? (bar.Value + 1) % (bar.Maximum + 1) : cur();
                // ProgressBar.Value throws when it is outside Minimum..Maximum, so a reported
                // value such as -1 or 120 (with a maximum of 100) is clamped to 0 or 100.
                bar.Value = Math.Max(0, Math.Min(bar.Maximum, value));
                info.Text = text();
            };
        }

        private static void Run(IWin32Window owner, string title, Func<bool> inExc, Func<int> cur, Func<int> max, Func<string> text, bool auto, Action<object> begin, object args)
        {
            Thread worker = new Thread(() => begin(args)) { IsBackground = true };
            worker.Start();
            while (!inExc() && worker.IsAlive) Thread.Sleep(10);
            // The wait loop above keeps the first tick from closing the dialog before the job has
            // set InExc.
            using (ProgressForm form = new ProgressForm(title, () => inExc() || worker.IsAlive, cur, max, text, auto))
            {
                form.timer.Start();
                form.ShowDialog(owner);
            }
            // Joining after the dialog closes means ExcResult is read only after BeginExc has
            // returned.
            worker.Join();
        }

        public static NetShop.Common.ExcResult Run(IWin32Window owner, NetShop.Common.IWaitExcFinish runner, object args)
        {
            // The job's current operation text is shown when there is one; otherwise ExcText is
            // shown.
            Run(owner, runner.ExcName, () => runner.InExc, () => runner.CurProgress, () => runner.MaxProgress, () => runner.CurOpereateInfo ?? runner.ExcText, runner.AutoChangeProgerss, runner.BeginExc, args);
            return runner.ExcResult;
        }

        public static NetShopClientPresenter.ExcResult Run(IWin32Window owner, NetShopClientPresenter.IWaitExcFinish runner, object args)
        {
            Run(owner, runner.ExcName, () => runner.InExc, () => runner.CurProgress, () => runner.MaxProgress, () => runner.CurOpereateInfo ?? runner.ExcText, runner.AutoChangeProgerss, runner.BeginExc, args);
            return runner.ExcResult;
        }
    }
}
