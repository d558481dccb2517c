/*
 * Moves products' description pictures to a chosen target and splits the work by target. Index 0,
 * the picture space, runs the presenter's jobs; every other target runs the controller's move with
 * the target's index as its space value. Either job runs on a BackgroundWorker set up by Start,
 * which keeps the worker's DoWorkEventArgs in running so the stop button can ask for cancellation.
 * The presenter reports through the IPhotoMoveView members and the controller through its
 * MessageSend and MoveFinish events; both paths reach the controls through Ui.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.OperateUtil;
using NetShopClientIView;
using NetShopClientPresenter;

namespace NetShop.Client.View
{
    /// <summary>
    /// Moves the pictures of the descriptions of the products chosen in the product list to a
    /// picture host. The picture space (its folders, capacity and the estimate of the size to move)
    /// is the presenter's; the shops' hosts (Taobao, Paipai, Yupoo, Zcm), three products at a time
    /// and the clearing of invalid pictures are the controller's.
    /// </summary>
    public class PhotoMoveForm : Form, IPhotoMoveView
    {
        /// <summary>
        /// A target's position in this array is its code: Move sends the index to the controller as
        /// SpaceValue, and only index 0 goes to the presenter.
        /// </summary>
        private static readonly string[] Targets = { "图片空间", "淘宝图片空间", "拍拍相册", "又拍相册", "展厅相册" };
        private readonly PhotoMovePresenter presenter;
        private readonly ProductPhotoMoveController controller;
        private readonly Label lblMoveInfo = new Label { Dock = DockStyle.Top, Height = 24 };
        private readonly ComboBox cboTarget = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 110 };
        private readonly ComboBox cboDir = new ComboBox { Width = 140 };
        private readonly CheckBox chkClear = new CheckBox { Text = "清除失效图片", AutoSize = true };
        private readonly Button btnSize = new Button { Text = "估算容量", AutoSize = true };
        private readonly Button btnMove = new Button { Text = "开始搬家", AutoSize = true };
        private readonly Button btnStop = new Button { Text = "停止", AutoSize = true, Enabled = false };
        private readonly ListBox lstInfo = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true };
        private readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Bottom, Height = 18 };
        private readonly Label lblState = new Label { Dock = DockStyle.Bottom, Height = 20 };
        /// <summary>
        /// Written on the worker thread when a job starts and cleared on completion, so it is
        /// non-null only while a job runs, which is when stop can flag it.
        /// </summary>
        private DoWorkEventArgs running;
        /// <summary>
        /// The picture space folders last sent by the presenter, kept so that switching back to
        /// target 0 can bind them again.
        /// </summary>
        private DataTable dirs;

        public PhotoMoveForm(List<int> ids, int shopId)
        {
            Text = "图片搬家";
            Width = 760;
            Height = 480;
            StartPosition = FormStartPosition.CenterParent;
            string sequence = LoginOnLine.CurLoginUser.Sequence;
            // Ids with no product row are dropped for the presenter, while the controller below
            // gets the full id list.
            presenter = new PhotoMovePresenter(this, sequence, ids.Select(id => new Entity("prd_product").FindByKey(id)).Where(e => e != null).ToList());
            controller = new ProductPhotoMoveController(sequence, ids) { ShopId = shopId };
            controller.PhotoMoveInited += (s, e) => { };
            // Controller events may arrive off the UI thread, so they go through Ui.
            controller.MessageSend += (s, e) => Ui(() => ShowMessage(e));
            controller.MoveFinish += (s, e) => Ui(() => EndRun("操作结束"));
            cboTarget.Items.AddRange(Targets);
            cboTarget.SelectedIndex = 0;
            cboTarget.SelectedIndexChanged += (s, e) => ShowDirectories();

            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(new Label { Text = "搬到", AutoSize = true });
            top.Controls.Add(cboTarget);
            top.Controls.Add(new Label { Text = "文件夹", AutoSize = true });
            top.Controls.Add(cboDir);
            top.Controls.AddRange(new Control[] { chkClear, btnSize, btnMove, btnStop });
            Controls.Add(lstInfo);
            Controls.Add(lblState);
            Controls.Add(bar);
            Controls.Add(top);
            Controls.Add(lblMoveInfo);
            btnSize.Click += (s, e) => Start(presenter.SizeOfPhoto, presenter.SizeOfCompleted, true);
            btnMove.Click += (s, e) => Move();
            // Stop only sets Cancel on the running job; whether and when the job stops depends on
            // the job reading it.
            btnStop.Click += (s, e) => { if (running != null) running.Cancel = true; };
            Load += (s, e) =>
            {
                // By Load the window handle exists, which the Invoke in Ui needs when the view
                // members are called from another thread.
                controller.Init(null, null);
                presenter.Init();
            };
        }

        private void Move()
        {
            if (cboTarget.SelectedIndex == 0)
            {
                Start(presenter.MovePhoto, presenter.MoveCompleted, true);
                return;
            }
            controller.SpaceValue = cboTarget.SelectedIndex.ToString();
            // A folder picked from the bound list gives its id. Otherwise the typed text is used,
            // which is how the other targets get a folder id, since ShowDirectories unbinds the
            // list for them.
            controller.DirId = cboDir.SelectedValue != null ? DataConvert.ToString(cboDir.SelectedValue) : cboDir.Text.Trim();
            controller.AutoClearFailPic = chkClear.Checked;
            Start(controller.MovePhoto, controller.MoveCompleted, false);
        }

        /// <summary>
        /// Runs a job on a worker; a stopped presenter job gives no result, so the form ends it.
        /// </summary>
        private void Start(DoWorkEventHandler work, RunWorkerCompletedEventHandler completed, bool isPresenter)
        {
            // Both start buttons stay disabled during the run; EndRun, or the presenter through
            // SetMoveEnable and SetSizeOfEnable, enables them again.
            btnSize.Enabled = btnMove.Enabled = false;
            btnStop.Enabled = true;
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            // DoWork runs on the worker thread, so running is set only once the job has begun; a
            // stop click before that has nothing to flag.
            worker.DoWork += (s, e) => { running = e; work(s, e); };
            // The job's progress goes through the same setters the presenter uses, and the user
            // state is shown as text.
            worker.ProgressChanged += (s, e) => { SetProgressBar(e.ProgressPercentage); SetStateInfo(DataConvert.ToString(e.UserState)); };
            worker.RunWorkerCompleted += (s, e) =>
            {
                running = null;
                btnStop.Enabled = false;
                // A cancelled presenter job is ended here and not passed to its completion
                // handler. Controller jobs always go on to completed, and their MoveFinish event
                // calls EndRun.
                if (isPresenter && e.Cancelled)
                {
                    EndRun("已停止");
                    return;
                }
                completed(s, e);
            };
            worker.RunWorkerAsync();
        }

        private void EndRun(string state)
        {
            btnSize.Enabled = btnMove.Enabled = true;
            btnStop.Enabled = false;
            bar.Value = 0;
            lblState.Text = state;
        }

        private void ShowMessage(MessageEventArgs e)
        {
            // Progress messages, whether the loading one or one starting with the total count
            // marker, replace the state line instead of filling the log list.
            if (e.message == ProductPhotoMoveController._Loading || e.message.StartsWith(ProductPhotoMoveController._TotalNumStart))
            {
                lblState.Text = "商品" + e.itemId + ": " + (e.message == ProductPhotoMoveController._Loading ? "正在搬家" : e.message);
                return;
            }
            // An item id of 0 or less marks a message not tied to a product, so it is logged
            // without the product prefix.
            lstInfo.Items.Add((e.itemId > 0 ? "商品" + e.itemId + ": " : "") + e.message);
            if (e.UrgentErrOccor && !string.IsNullOrEmpty(e.UrgentErrInfo))
            {
                lstInfo.Items.Add(e.UrgentErrInfo);
            }
        }

        private void Ui(Action action)
        {
            // Invoke waits until the action has run, so GetDirectoryId can read id right after the
            // call.
            if (InvokeRequired) Invoke(action);
            else action();
        }

        /// <summary>
        /// The picture space's folders to choose from; for another host the folder's id is typed.
        /// </summary>
        private void ShowDirectories()
        {
            // Only the picture space has a folder list; for any other target the box is unbound
            // and cleared for typing.
            cboDir.DataSource = cboTarget.SelectedIndex == 0 ? dirs : null;
            if (cboDir.DataSource == null)
            {
                cboDir.Text = "";
                return;
            }
            cboDir.DisplayMember = "directoryName";
            cboDir.ValueMember = "directoryId";
        }

        public void BindDirectory(DataTable dt)
        {
            Ui(() =>
            {
                dirs = dt;
                ShowDirectories();
            });
        }

        public int GetDirectoryId()
        {
            int id = 0;
            // Read through Ui because the presenter may call this from its worker thread.
            Ui(() => id = DataConvert.ToInt(cboDir.SelectedValue));
            return id;
        }

        public void SetMoveInfo(string info)
        {
            Ui(() => lblMoveInfo.Text = info);
        }

        public void AddInfoItem(string info)
        {
            Ui(() => lstInfo.Items.Add(info));
        }

        public void SetMaxProgress(int max)
        {
            // The maximum is kept at 1 or more, so a max of 0 gives 1.
            Ui(() => bar.Maximum = Math.Max(1, max));
        }

        public void SetProgressBar(int value)
        {
            // The value is clamped into 0..Maximum because a ProgressBar throws on values out of
            // range; for example, 120 with a Maximum of 100 shows 100.
            Ui(() => bar.Value = Math.Max(0, Math.Min(bar.Maximum, value)));
        }

        public void SetStateInfo(string info)
        {
            Ui(() => lblState.Text = info);
        }

        public void SetMoveEnable()
        {
            Ui(() => btnMove.Enabled = true);
        }

        public void SetSizeOfEnable()
        {
            Ui(() => btnSize.Enabled = true);
        }
    }
}
