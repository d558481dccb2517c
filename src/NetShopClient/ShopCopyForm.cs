/*
 * Copies products from one shop into another through ShopCopyController, one button step at a
 * time. LoadProducts fills dtos with the products to copy, or first starts a download of the
 * source shop. The later steps map categories, count pictures, copy with a timer polling progress,
 * check the arrived copies, make upload tasks and start uploads. Steps called by name through
 * U.Run count as failed when it returns null. ShowRows redraws the grid from dtos. Copies() gives
 * the controller's map of copies by target product id, and the check, task and upload steps write
 * their Result and UploadTaskId there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShopEngine;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Copies a shop's products into another shop, also of another platform: the source shop's
    /// products (downloaded first when it has none here), their categories on the target platform,
    /// the pictures still to move, the copy, the check of what arrived and the upload tasks that
    /// send the copies.
    /// </summary>
    public class ShopCopyForm : Form
    {
        private readonly ShopCopyController controller = new ShopCopyController();
        private readonly ComboBox cboSource = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        private readonly ComboBox cboTarget = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        private readonly CheckBox chkAutoSort = new CheckBox { Text = "自动创建店铺分类", AutoSize = true };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        private readonly Label lblState = new Label { Dock = DockStyle.Bottom, Height = 36 };
        /// <summary>
        /// Polls the running copy every 300 ms; Copy starts it and WatchCopy stops it.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 300 };
        /// <summary>
        /// The products to copy as the controller returned them. Each successful load replaces it,
        /// and ShowRows shows it one row per product.
        /// </summary>
        private Dictionary<int, ShopCopyDTO> dtos = new Dictionary<int, ShopCopyDTO>();
        /// <summary>
        /// Id of the source shop's product download task. 0 means none is known, and RefreshStates
        /// then shows no download line.
        /// </summary>
        private int downTaskId;

        public ShopCopyForm()
        {
            Text = "店铺复制";
            Width = 1000;
            Height = 560;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(new Label { Text = "从", AutoSize = true });
            top.Controls.Add(cboSource);
            top.Controls.Add(new Label { Text = "复制到", AutoSize = true });
            top.Controls.Add(cboTarget);
            top.Controls.Add(chkAutoSort);
            top.Controls.Add(U.NewButton("读取商品", LoadProducts));
            top.Controls.Add(U.NewButton("转换类目", MapSorts));
            // Counts the pictures still to move for the listed products, and redraws only when the
            // step succeeds.
            top.Controls.Add(U.NewButton("统计图片", () => { if (U.Run(this, controller, "GetPhotoNums", "统计图片", dtos) != null) ShowRows(); }));
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.Add(U.NewButton("开始复制", Copy));
            bottom.Controls.Add(U.NewButton("停止", controller.StopMoveProduct));
            bottom.Controls.Add(U.NewButton("检查", Check));
            bottom.Controls.Add(U.NewButton("创建上传任务", MakeTasks));
            bottom.Controls.Add(U.NewButton("开始上传", Upload));
            bottom.Controls.Add(U.NewButton("刷新状态", RefreshStates));
            Controls.Add(grid);
            Controls.Add(lblState);
            Controls.Add(bottom);
            Controls.Add(top);
            timer.Tick += (s, e) => WatchCopy();
            Load += (s, e) => U.AddShops(controller.GetShopList(), cboSource, cboTarget);
        }

        private int SourceId
        {
            // LoadProducts treats 0 as no shop chosen.
            get { return U.SelectedId(cboSource); }
        }

        private int TargetId
        {
            get { return U.SelectedId(cboTarget); }
        }

        /// <summary>
        /// The copies made, by their id in the target shop.
        /// </summary>
        private Dictionary<int, ShopCopyDTO> Copies()
        {
            // The controller's map can be null before any copy, so callers always get a dictionary
            // to iterate.
            return controller.DicTargetPrdIdAndShopCopyDTO ?? new Dictionary<int, ShopCopyDTO>();
        }

        private void LoadProducts()
        {
            // Both shops must be chosen, must differ and must still exist before anything is read.
            if (SourceId == 0 || TargetId == 0 || SourceId == TargetId || !controller.IsExistShops(new List<int> { SourceId, TargetId }))
            {
                MessageBox.Show(this, "请选择两个不同的店铺", Text);
                return;
            }
            // A source shop with no local products switches to downloading instead of reading.
            if (!controller.IsShopHavePrd(SourceId))
            {
                DownloadSource();
                return;
            }
            NetShop.Common.ExcResult r = U.Run(this, controller, "GetPrdInfoForCopy", "读取商品", SourceId, TargetId);
            if (r == null) return;
            // ResultList[0] holds the product dictionary. The status line notes that products
            // already in the target under the same name are left out.
            dtos = (Dictionary<int, ShopCopyDTO>)r.ResultList[0];
            ShowRows();
            lblState.Text = "共" + dtos.Count + "个商品可以复制（目标店铺已有同名商品的不再列出）";
        }

        /// <summary>
        /// The source shop has no products here: its products are downloaded first (once).
        /// </summary>
        private void DownloadSource()
        {
            IList<EntityCustom> tasks = controller.GetPrdDownTask(SourceId);
            // An existing download task for the source is reused and only the first one is
            // tracked, so the question is asked only when there is none.
            if (tasks.Count > 0)
            {
                downTaskId = tasks[0].GetInt("id");
            }
            else if (MessageBox.Show(this, "源店铺还没有商品，先下载源店铺的商品？", Text, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Adds a product download task for the source shop and sets it to WAIT.
                downTaskId = controller.AddDownTask(new DownloadTaskDTO { ShopId = SourceId, ContentType = (int)ContentTypeEnum.Product }, 1);
                controller.UpdateDownTaskState(downTaskId, (int)DownloadStateEnum.WAIT);
            }
            // Shows the download state at once, whether the task was reused, created or declined.
            RefreshStates();
        }

        private void MapSorts()
        {
            // On success, each product's target category id is set from its source category id,
            // and the grid is redrawn.
            if (U.Run(this, controller, "TranseferPrdSort", "转换类目", SourceId, TargetId, dtos) == null) return;
            foreach (ShopCopyDTO dto in dtos.Values)
            {
                dto.TargetPrdSortId = dto.SourcePrdSortId;
            }
            ShowRows();
        }

        private void Copy()
        {
            // There is nothing to copy until LoadProducts has filled dtos.
            if (dtos.Count == 0) return;
            controller.BeginMoveProduct(SourceId, TargetId, chkAutoSort.Checked, dtos);
            // Progress is followed through the timer rather than waited for here.
            timer.Start();
        }

        private void WatchCopy()
        {
            lblState.Text = controller.CurOpereateInfo + " (" + controller.CurProgress + "/" + controller.MaxProgress + ")";
            // Keeps polling until the controller reports IsStopMove. Then the timer stops and the
            // summary counts the entries in Copies().
            if (!controller.IsStopMove) return;
            timer.Stop();
            ShowRows();
            lblState.Text = "复制结束：已复制" + Copies().Count + "个商品";
        }

        /// <summary>
        /// Which copies are here, and what each lacks for its platform.
        /// </summary>
        private void Check()
        {
            // Asks which of the product ids the controller collected exist; a null list is sent as
            // empty.
            NetShop.Common.ExcResult r = U.Run(this, controller, "CheckPrdExist", "检查商品", controller.LstGetProductIds ?? new List<int>());
            if (r == null) return;
            List<int> arrived = ((IList<int>)r.ResultList[0] ?? new List<int>()).ToList();
            foreach (KeyValuePair<int, ShopCopyDTO> copy in Copies())
            {
                // Each copy, keyed by its target id, is marked copied or not found according to
                // the returned list.
                copy.Value.Result = arrived.Contains(copy.Key) ? "已复制" : "未找到";
            }
            // Only arrived copies are checked. ResultList[1] maps an id to a message of what the
            // product lacks, and an empty message means complete.
            NetShop.Common.ExcResult complete = arrived.Count == 0 ? null : U.Run(this, controller, "CheckSelectedProducts", "检测商品", arrived);
            if (complete != null)
            {
                foreach (KeyValuePair<int, string> msg in (Dictionary<int, string>)complete.ResultList[1])
                {
                    Copies()[msg.Key].Result = string.IsNullOrEmpty(msg.Value) ? "完整" : msg.Value;
                }
            }
            ShowRows();
        }

        /// <summary>
        /// The upload tasks of the copies: made for those that have none, the sent or failed ones
        /// set to wait again.
        /// </summary>
        private void MakeTasks()
        {
            Dictionary<int, ShopCopyDTO> copies = Copies();
            // Keeps only the target shop's waiting upload data that belongs to a copy.
            List<WaitUploadDataDTO> waiting = controller.GetWaitUploadData(new List<Entity> { controller.GetShopEntityByShopId(TargetId) })
                .Where(w => copies.ContainsKey(w.UploadEntityId)).ToList();
            if (waiting.Count > 0)
            {
                NetShop.Common.ExcResult r = U.Run(this, controller, "save", "创建上传任务", TargetId, waiting);
                if (r == null) return;
                Dictionary<int, int> tasks = (Dictionary<int, int>)r.ResultList[0];
                foreach (KeyValuePair<int, ShopCopyDTO> copy in copies)
                {
                    // A copy takes the task under its own key. Without one it takes the task under
                    // key 0, if present, and otherwise keeps its previous task id. With tasks
                    // {5:11, 0:12}, copy 5 gets 11 and copy 6 gets 12.
                    copy.Value.UploadTaskId = tasks.ContainsKey(copy.Key) ? tasks[copy.Key] : tasks.ContainsKey(0) ? tasks[0] : copy.Value.UploadTaskId;
                }
            }
            // Runs even when nothing was waiting, so copies that already have tasks are still
            // passed to SetUploadTask.
            controller.SetUploadTask(copies, TargetId);
            ShowRows();
        }

        /// <summary>
        /// Starts the copies' upload tasks, then sends them, the oldest first, as the upload task
        /// list does; an Amazon shop's task, which gathers many records, is not sent from here.
        /// </summary>
        private void Upload()
        {
            if (U.Run(this, controller, "reUpload", "开始上传", Copies()) == null) return;
            // The distinct positive task ids in ascending order, so the lowest id is sent first.
            List<int> started = Copies().Values.Select(d => d.UploadTaskId).Where(id => id > 0).Distinct().OrderBy(id => id).ToList();
            // With no started task, or an Amazon target, the method ends once the tasks are
            // started.
            if (started.Count == 0 || controller.GetShopEntityByShopId(TargetId).GetInt("sysId") == (int)SysInfoEnum.Amazon) return;
            // The dialog sends the tasks modally, and states are refreshed after it closes.
            using (UploadOnlineForm f = new UploadOnlineForm(started))
            {
                f.ShowDialog(this);
            }
            RefreshStates();
        }

        private void RefreshStates()
        {
            List<string> parts = new List<string>();
            if (downTaskId > 0)
            {
                Entity task = controller.GetDownTaskByID(downTaskId);
                Dictionary<int, int> counts = controller.GetDownloadStateAndCountsByTaskId(downTaskId);
                // The task counts as done only in the FINISH state, and a missing task reads as
                // unfinished. The product count sums only the AlreadyDownload entries.
                parts.Add("源店铺商品下载任务" + downTaskId + "：" + (task != null && task.GetInt("state") == (int)DownloadStateEnum.FINISH ? "已完成" : "未完成")
                    + "，已下载" + counts.Where(c => c.Key == (int)DownloadStateEnum.AlreadyDownload).Sum(c => c.Value) + "个商品");
            }
            List<int> taskIds = Copies().Values.Select(d => d.UploadTaskId).Where(id => id > 0).Distinct().ToList();
            if (taskIds.Count > 0)
            {
                int sysId = controller.GetShopEntityByShopId(TargetId).GetInt("sysId");
                Dictionary<int, int> states = controller.OnRefreshGrid(taskIds, sysId) ?? new Dictionary<int, int>();
                // Missing states count as 0. States 1 to 4 are shown under the not-started,
                // uploading, succeeded and failed labels.
                Func<int, int> n = s => states.ContainsKey(s) ? states[s] : 0;
                parts.Add("上传任务：未开始" + n(1) + "，上传中" + n(2) + "，成功" + n(3) + "，失败" + n(4));
                // Failure messages go into the Result of the copies keyed by their target id; ids
                // that aren't copies are ignored.
                foreach (KeyValuePair<int, string> fail in controller.SetUpLoadFailMsg(taskIds, sysId))
                {
                    if (Copies().ContainsKey(fail.Key)) Copies()[fail.Key].Result = fail.Value;
                }
                ShowRows();
            }
            // The parts are joined with newlines. With no download task and no upload tasks, the
            // label is cleared.
            lblState.Text = string.Join(Environment.NewLine, parts);
        }

        private void ShowRows()
        {
            DataTable dt = new DataTable();
            // A fresh table of text columns is built on every redraw, and ids of 0 or less show as
            // blank.
            foreach (string c in new[] { "源商品编号", "源商品", "店铺分类", "目标类目", "新商品编号", "上传任务", "信息" }) dt.Columns.Add(c);
            foreach (ShopCopyDTO d in dtos.Values)
            {
                dt.Rows.Add(d.SourcePrdId, d.SourcePrdName, d.SourceShopSortNames, d.SourcePrdSortName, d.TargetPrdId > 0 ? d.TargetPrdId.ToString() : "",
                    d.UploadTaskId > 0 ? d.UploadTaskId.ToString() : "", d.Result);
            }
            grid.DataSource = dt;
        }
    }
}
