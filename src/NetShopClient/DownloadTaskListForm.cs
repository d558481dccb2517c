/*
 * Lists download tasks, filtered by shop, content type and task list or recycle bin, and runs
 * actions on the selected tasks. BindGrid reloads the list outright. Every 2 seconds RefreshGrid
 * asks the controller only for what changed since lastRefresh and merges that into a fresh table.
 * Show rebinds the grid, hides the internal columns, names the headers and keeps the same tasks
 * selected by id. Each action goes through U.Run with a code and an argument whose shape depends
 * on the action: id to state, id to content type, or a list of ids. After it the grid is reloaded.
 * The detail and condition forms open modally for the first selected task.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShopEngine;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The download tasks: their states and counts, refreshed while the form is open with the
    /// download engine's messages; start, stop, restart, delete, restore and delete for good,
    /// and a task's conditions.
    /// </summary>
    public class DownloadTaskListForm : Form
    {
        private readonly DownloadTaskListController controller = new DownloadTaskListController();
        private readonly DownloadTaskListDTO dto = new DownloadTaskListDTO();
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        private readonly ComboBox cboContent = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 70 };
        private readonly ComboBox cboBin = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private readonly Label lblMsg = new Label { Dock = DockStyle.Bottom, Height = 20 };
        private readonly Label lblEngine = new Label { Dock = DockStyle.Bottom, Height = 20 };
        /// <summary>
        /// Ticks every 2000 ms; started on Load and stopped when the form closes.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 2000 };
        /// <summary>
        /// When the tasks were last read; RefreshGrid passes it to the controller so only later
        /// changes come back.
        /// </summary>
        private DateTime lastRefresh;

        public DownloadTaskListForm()
        {
            Text = "下载任务";
            Width = 1000;
            Height = 560;
            StartPosition = FormStartPosition.CenterParent;
            // The index order is relied on: FillDto maps 1 to product, 2 to order and 0 to no
            // content filter.
            cboContent.Items.AddRange(new object[] { "全部", "商品", "订单" });
            cboContent.SelectedIndex = 0;
            // Index 1, the recycle bin, sets IsDelete.
            cboBin.Items.AddRange(new object[] { "任务列表", "回收站" });
            cboBin.SelectedIndex = 0;
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "店铺", AutoSize = true }, cboShop, new Label { Text = "内容", AutoSize = true }, cboContent, cboBin });
            U.AddButton(top, "刷新", BindGrid);
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            U.AddButton(bottom, "开始", () => Run("begin", "开始任务", StateOfSelected()));
            U.AddButton(bottom, "停止", () => Run("stop", "停止任务", StateOfSelected()));
            // Restart needs each task's content type instead of its state.
            U.AddButton(bottom, "重新开始", () => Run("restart", "重新开始任务", SelectedRows().ToDictionary(r => Id(r), r => (ContentTypeEnum)DataConvert.ToInt(r["contentType"]))));
            U.AddButton(bottom, "删除", () => Run("delete", "删除任务", StateOfSelected()));
            // Restore and delete for good take only the task ids.
            U.AddButton(bottom, "还原", () => Run("revert", "还原任务", SelectedRows().Select(Id).ToList()));
            U.AddButton(bottom, "彻底删除", () => Run("deleteForever", "彻底删除任务", SelectedRows().Select(Id).ToList()));
            U.AddButton(bottom, "清空所有任务", ClearAll);
            U.AddButton(bottom, "查看条件", LookTask);
            U.AddButton(bottom, "明细", () =>
            {
                DataRow row = SelectedRows().FirstOrDefault();
                if (row == null) return;
                // After the detail form closes the list is reloaded, since record actions change
                // the task's counts.
                using (DownloadDetailForm f = new DownloadDetailForm(Id(row))) f.ShowDialog(this);
                BindGrid();
            });
            Controls.Add(grid);
            Controls.Add(bottom);
            Controls.Add(lblEngine);
            Controls.Add(lblMsg);
            Controls.Add(top);
            cboShop.SelectedIndexChanged += (s, e) => BindGrid();
            cboContent.SelectedIndexChanged += (s, e) => BindGrid();
            cboBin.SelectedIndexChanged += (s, e) => BindGrid();
            timer.Tick += (s, e) => RefreshGrid();
            Load += (s, e) =>
            {
                U.BindAll(cboShop, controller.GetAllShopInfo(), "name", "全部");
                BindGrid();
                // Started after the first BindGrid, so the first tick finds a bound table to
                // refresh.
                timer.Start();
            };
            FormClosed += (s, e) => timer.Stop();
        }

        private static int Id(DataRow row)
        {
            return DataConvert.ToInt(row["id"]);
        }

        private List<DataRow> SelectedRows()
        {
            // Rows are DataRowViews because the grid is always bound to a DataTable.
            return grid.SelectedRows.Cast<DataGridViewRow>().Select(r => ((DataRowView)r.DataBoundItem).Row).ToList();
        }

        private Dictionary<int, DownloadStateEnum> StateOfSelected()
        {
            return SelectedRows().ToDictionary(r => Id(r), r => (DownloadStateEnum)DataConvert.ToInt(r["state"]));
        }

        private void FillDto()
        {
            dto.ShopId = DataConvert.ToInt(cboShop.SelectedValue);
            // Example: index 2 gives OrderInfo, index 0 gives 0 (every content type).
            dto.ContentType = cboContent.SelectedIndex == 1 ? (int)ContentTypeEnum.Product : cboContent.SelectedIndex == 2 ? (int)ContentTypeEnum.OrderInfo : 0;
            dto.IsDelete = cboBin.SelectedIndex == 1;
        }

        private void BindGrid()
        {
            FillDto();
            // Set before reading, so the next refresh asks for changes since this read.
            lastRefresh = DateTime.Now;
            Show(controller.OnBindingGrid(dto));
            lblMsg.Text = "最近消息：" + controller.OnShowDownloadMsg();
        }

        /// <summary>
        /// Reads the shown tasks again with what changed since the last reading: new and changed
        /// tasks come in, those that left the list go.
        /// </summary>
        private void RefreshGrid()
        {
            DataTable shown = grid.DataSource as DataTable;
            // Before the first bind there is nothing to refresh.
            if (shown == null) return;
            FillDto();
            dto.LastRefreshTime = lastRefresh;
            // Taken before the call, so a change made while the call runs is fetched again on the
            // next tick.
            DateTime now = DateTime.Now;
            DataTable tasks, changed, left;
            string msg;
            // The shown ids go as one comma-separated string, e.g. "12,9,4".
            controller.OnRefreshGrid(dto, out tasks, out msg, string.Join(",", shown.Rows.Cast<DataRow>().Select(Id)), out changed, out left);
            lastRefresh = now;
            // The id key lets LoadDataRow and Rows.Find match rows by id.
            tasks.PrimaryKey = new[] { tasks.Columns["id"] };
            foreach (DataRow row in changed.Rows)
            {
                // LoadDataRow with a key replaces the row with the same id or adds it if absent;
                // true marks it unchanged.
                tasks.LoadDataRow(row.ItemArray, true);
            }
            foreach (DataRow row in left.Rows)
            {
                // Removed only if still present in the table.
                DataRow gone = tasks.Rows.Find(row["id"]);
                if (gone != null) tasks.Rows.Remove(gone);
            }
            // Newest ids first; ToTable makes the sorted copy that gets bound.
            tasks.DefaultView.Sort = "id desc";
            Show(tasks.DefaultView.ToTable());
            lblMsg.Text = "最近消息：" + msg;
            // lblMsg takes the refresh's message, lblEngine the engine's.
            lblEngine.Text = controller.OnShowDownloadMsg();
        }

        /// <summary>
        /// Shows the tasks, keeping the chosen ones chosen.
        /// </summary>
        private void Show(DataTable tasks)
        {
            // On the first call nothing is bound, so nothing is chosen; otherwise the ids selected
            // before rebinding are kept.
            HashSet<int> chosen = new HashSet<int>(grid.DataSource == null ? new int[0] : SelectedRows().Select(Id));
            grid.DataSource = tasks;
            // Every table shown must have these columns and the header columns below, since
            // grid.Columns[name] is dereferenced directly.
            string[] hidden = { "shopId", "sysId", "contentType", "isSpecific", "state" };
            foreach (string name in hidden) grid.Columns[name].Visible = false;
            string[,] headers = { { "id", "编号" }, { "shopName", "店铺" }, { "contentTypeName", "内容" }, { "stateName", "状态" }, { "total", "记录数" }, { "done", "成功" },
                { "failed", "失败" }, { "msg", "消息" }, { "createTime", "创建时间" }, { "modifyTime", "更新时间" } };
            for (int i = 0; i < headers.GetLength(0); i++) grid.Columns[headers[i, 0]].HeaderText = headers[i, 1];
            // Binding selects a row by itself; clearing and reselecting by id keeps a refresh from
            // moving the selection.
            grid.ClearSelection();
            foreach (DataGridViewRow row in grid.Rows)
            {
                row.Selected = chosen.Contains(Id(((DataRowView)row.DataBoundItem).Row));
            }
        }

        private void Run(string code, string name, object arg)
        {
            // With nothing selected no action runs, though its argument was already built.
            if (grid.SelectedRows.Count == 0) return;
            U.Run(this, controller, code, name, arg);
            BindGrid();
        }

        private void ClearAll()
        {
            // Clearing all tasks needs confirmation.
            if (MessageBox.Show(this, "确定清空所有下载任务？", Text, MessageBoxButtons.OKCancel) != DialogResult.OK) return;
            controller.OnClearAllTasks();
            BindGrid();
        }

        private void LookTask()
        {
            DataRow row = SelectedRows().FirstOrDefault();
            if (row == null) return;
            // Opens with the task's id, shop id and content type from the selected row.
            using (LookDownloadTaskForm f = new LookDownloadTaskForm(Id(row), DataConvert.ToInt(row["shopId"]), (ContentTypeEnum)DataConvert.ToInt(row["contentType"])))
            {
                f.ShowDialog(this);
            }
        }
    }
}
