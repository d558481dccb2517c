/*
 * Runs the data move on a BackgroundWorker whose work, progress and completion handlers all belong
 * to DataMovePresenter. The form offers IDataMoveView's setters for the bar and the message,
 * DoMoveData to start the worker, and CloseForm.
 */
using System.ComponentModel;
using System.Windows.Forms;
using NetShopClientIView;
using NetShopClientPresenter;

namespace NetShop.Client.View
{
    /// <summary>
    /// Moves the tables of the old store into the current database, with its progress.
    /// </summary>
    public class DataMoveForm : Form, IDataMoveView
    {
        private readonly DataMovePresenter presenter;
        private readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Top };
        private readonly Label lblMsg = new Label { Dock = DockStyle.Fill };
        private readonly BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };

        public DataMoveForm()
        {
            presenter = new DataMovePresenter(this);
            Text = "数据迁移";
            Width = 420;
            Height = 120;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(lblMsg);
            Controls.Add(bar);
            worker.DoWork += presenter.backgroundWorker1_DoWork;
            worker.ProgressChanged += presenter.backgroundWorker1_ProgressChanged;
            worker.RunWorkerCompleted += presenter.backgroundWorker1_RunWorkerCompleted;
            // Shown is used rather than Load, so the presenter's start handler runs with the form
            // already on screen.
            Shown += presenter.View_Load;
        }

        public int ProgressBarMaximum
        {
            set { bar.Maximum = value; }
        }

        public int ProgressPersenter
        {
            // Values above the maximum are capped, so a maximum of 50 and a value of 60 show 50,
            // because ProgressBar throws past its maximum.
            set { bar.Value = System.Math.Min(bar.Maximum, value); }
        }

        public string ProgressMsg
        {
            set { lblMsg.Text = value; }
        }

        public void DoMoveData()
        {
            // The worker passes itself as the argument, so the DoWork handler gets it as
            // e.Argument.
            worker.RunWorkerAsync(worker);
        }

        public void CloseForm(string msg)
        {
            MessageBox.Show(this, msg);
            Close();
        }
    }
}
