using System;
using System.Threading;
using System.Windows.Forms;

namespace NetShop.Common
{
    /// <summary>
    /// Runs work on a worker thread while a wait bar is shown, and returns when the work is done.
    /// </summary>
    public static class ExcuteUseProgessBar
    {
        /// <summary>
        /// Shows a wait bar with the text, checks every interval milliseconds whether the work has
        /// ended, and gives the work's result; an error of the work is thrown here.
        /// </summary>
        public static object Excute(string text, int interval, ExcuteHandler handler, params object[] parms)
        {
            object result = null;
            Exception error = null;
            Thread worker = new Thread(() =>
            {
                try { result = handler(parms); }
                catch (Exception ex) { error = ex; }
            });
            worker.IsBackground = true;
            worker.Start();
            using (Form form = new Form())
            {
                form.Text = text;
                form.Width = 360;
                form.Height = 90;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.ControlBox = false;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.Controls.Add(new ProgressBar { Dock = DockStyle.Fill, Style = ProgressBarStyle.Marquee });
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = Math.Max(10, interval) };
                timer.Tick += (s, e) =>
                {
                    if (worker.IsAlive) return;
                    timer.Stop();
                    form.Close();
                };
                form.Shown += (s, e) => timer.Start();
                form.ShowDialog();
                timer.Dispose();
            }
            worker.Join();
            if (error != null) throw error;
            return result;
        }
    }
}
