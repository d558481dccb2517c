/*
 * Shows the detail records of one upload task in a grid, under a label of counts per upload state.
 * Bind reloads the whole grid from the controller. RefreshGrid instead sends the ids now on screen
 * so the controller can report changed and deleted rows. Both stamp the refresh time on the shared
 * DTO, which also carries the task id and the chosen rows' ids and states into the controller
 * calls. After an action the form closes if the controller no longer finds the task, and rebinds
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The details of an upload task that gathers many records: start, stop, restart and delete
    /// the chosen ones, the refresh, and how many are in each state.
    /// </summary>
    public class UploadDetailForm : Form
    {
        private readonly UploadDetailController controller = new UploadDetailController();
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private readonly Label lblCount = new Label { Dock = DockStyle.Top, Height = 20 };
        private readonly UploadDetailDTO dto = new UploadDetailDTO();

        public UploadDetailForm(int uploadTaskId)
        {
            Text = "上传任务明细";
            Width = 800;
            Height = 500;
            StartPosition = FormStartPosition.CenterParent;
            // The task id is kept as a string on the DTO, and later calls read it from there.
            dto.CurrentUploadTaskId = uploadTaskId.ToString();
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.Add(U.NewButton("开始", () => Run("begin", "开始")));
            bottom.Controls.Add(U.NewButton("停止", () => Run("stop", "停止")));
            bottom.Controls.Add(U.NewButton("重新上传", () => Run("restart", "重新上传")));
            bottom.Controls.Add(U.NewButton("删除", () => Run("delete", "删除")));
            bottom.Controls.Add(U.NewButton("刷新", RefreshGrid));
            Controls.Add(grid);
            Controls.Add(bottom);
            Controls.Add(lblCount);
            // The first query waits for Load, so it runs when the form is shown rather than when
            // it is built.
            Load += (s, e) => Bind();
        }

        private void Bind()
        {
            grid.DataSource = controller.OnBindingGrid(dto);
            UploadTaskListForm.ShowColumns(grid);
            // The refresh time is stamped after each full load and travels with the DTO into the
            // next refresh call.
            dto.RefreshTime = DateTime.Now;
            ShowCounts();
        }

        private void RefreshGrid()
        {
            DataTable details, changed, deleted;
            // Builds the comma-joined ids of the rows on screen, for example "12,15,20". The cast
            // relies on Bind having already set a DataTable as the grid's source.
            string ids = string.Join(",", ((DataTable)grid.DataSource).Rows.Cast<DataRow>().Select(r => DataConvert.ToString(r["id"])));
            controller.OnRefreshGrid(dto, out details, out changed, out deleted, ids, null);
            dto.RefreshTime = DateTime.Now;
            grid.DataSource = details;
            UploadTaskListForm.ShowColumns(grid);
            ShowCounts();
            // This is appended after ShowCounts has set the label, so the change summary follows
            // the per-state counts instead of being overwritten.
            lblCount.Text += "  (状态变化" + changed.Rows.Count + "个，删除" + deleted.Rows.Count + "个)";
        }

        private void ShowCounts()
        {
            // Each pair becomes the name StateName gives for its key followed by the count. A pair
            // (3, 7), for example, reads as that name plus "7个", and the pairs are joined with
            // full-width commas.
            lblCount.Text = string.Join("，", controller.OnChangePageCount(dto).Select(kv => StateName(kv.Key) + kv.Value + "个"));
        }

        private static string StateName(int state)
        {
            switch ((UploadStateEnum)state)
            {
                case UploadStateEnum.未开始: return "未开始";
                case UploadStateEnum.正常完结中: return "上传中";
                case UploadStateEnum.Success: return "上传成功";
                case UploadStateEnum.Failed: return "上传失败";
                case UploadStateEnum.用户停止: return "已停止";
                // Any state not listed above, including a value outside the enum, is shown as
                // paused.
                default: return "暂停";
            }
        }

        private void Run(string code, string name)
        {
            // Only the selected grid rows are acted on; each underlying DataRow is taken from its
            // bound DataRowView.
            List<DataRow> rows = grid.SelectedRows.Cast<DataGridViewRow>().Select(r => ((DataRowView)r.DataBoundItem).Row).ToList();
            if (rows.Count == 0) return;
            // The id-to-state map and the id list are both filled from the same selection before
            // the action starts.
            dto.DicUploadDetailIdAndUploadState = rows.ToDictionary(r => DataConvert.ToInt(r["id"]), r => (UploadStateEnum)DataConvert.ToInt(r["uploadState"]));
            dto.LstUploadDetailIds = rows.Select(r => DataConvert.ToInt(r["id"])).ToList();
            NetShop.Common.ExcResult r2 = U.Start(this, controller, code, name, dto);
            if (!r2.ExcSuc)
            {
                // A failure is shown, but it does not stop the check and reload below.
                MessageBox.Show(this, r2.Ex.Message, Text);
            }
            // When the controller no longer finds the task, the form closes instead of rebinding.
            if (!controller.SelectData(dto.CurrentUploadTaskId))
            {
                Close();
                return;
            }
            Bind();
        }
    }
}
