/*
 * Shows the records of one download task in pages of 20, filtered by state, and runs begin, stop,
 * restart or delete on the selected records. One DTO carries every request to the controller: the
 * task id, the page index, the state filter and, before an action, the selected ids with their
 * states. The Load handler fills the state list, adds "全部" with value "0", then binds the first
 * page. Changing the state goes back to page 1, paging moves within the controller's per-state
 * count, and each action reloads the grid afterwards.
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
    /// The records of one download task, a page at a time by state: start, stop, restart, delete.
    /// </summary>
    public class DownloadDetailForm : Form
    {
        /// <summary>
        /// Rows per page; the DTO's page size and PageCount's division both use it.
        /// </summary>
        private const int PageSize = 20;
        private readonly DownloadDetailController controller = new DownloadDetailController();
        /// <summary>
        /// One DTO is reused for every call, so a field set by one step stays set for the next.
        /// </summary>
        private readonly DownloadDetailDTO dto = new DownloadDetailDTO { PageIndex = 1, PageSize = PageSize };
        private readonly ComboBox cboState = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private readonly Label lblPage = new Label { AutoSize = true };

        public DownloadDetailForm(int taskId)
        {
            dto.TaskId = taskId;
            Text = "下载明细";
            Width = 900;
            Height = 520;
            StartPosition = FormStartPosition.CenterParent;
            cboState.DisplayMember = "name";
            cboState.ValueMember = "value";
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "状态", AutoSize = true }, cboState });
            U.AddButton(top, "上一页", () => Page(-1));
            U.AddButton(top, "下一页", () => Page(1));
            top.Controls.Add(lblPage);
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            U.AddButton(bottom, "开始", () => Run("begin", "开始下载"));
            U.AddButton(bottom, "停止", () => Run("stop", "停止下载"));
            U.AddButton(bottom, "重新下载", () => Run("restart", "重新下载"));
            U.AddButton(bottom, "删除", () => Run("delete", "删除明细"));
            Controls.Add(grid);
            Controls.Add(bottom);
            Controls.Add(top);
            // The state handler is attached after DataSource is set, so binding the list does not
            // reload the grid by itself; the explicit BindGrid below does.
            Load += (s, e) =>
            {
                DataTable states = controller.GetEnumDt("xzzt", 0);
                DataRow all = states.NewRow();
                all["name"] = "全部";
                // "0" converts to state 0, the no-filter choice.
                all["value"] = "0";
                states.Rows.InsertAt(all, 0);
                cboState.DataSource = states;
                cboState.SelectedIndexChanged += (s2, e2) =>
                {
                    // Back to page 1, since the old page may lie beyond the new state's page
                    // count.
                    dto.PageIndex = 1;
                    BindGrid();
                };
                BindGrid();
            };
        }

        private int PageCount
        {
            get
            {
                // Counts come keyed by state; a state missing from the dictionary leaves count at
                // 0.
                Dictionary<int, int> counts = controller.OnChangePageCount(dto);
                int count;
                counts.TryGetValue(dto.State, out count);
                // Rounded-up division, at least 1: 0 records give 1 page, 20 give 1, 21 give (21 +
                // 19) / 20 = 2.
                return Math.Max(1, (count + PageSize - 1) / PageSize);
            }
        }

        private void BindGrid()
        {
            // The state filter is reread from the list on every bind.
            dto.State = DataConvert.ToInt(cboState.SelectedValue);
            dto.LastRefreshTime = DateTime.Now;
            grid.DataSource = controller.OnBindingGrid(dto);
            // PageCount asks the controller again for the counts.
            lblPage.Text = dto.PageIndex + "/" + PageCount;
        }

        private void Page(int step)
        {
            int index = dto.PageIndex + step;
            // A step out of range is ignored, e.g. "上一页" on page 1 does nothing.
            if (index < 1 || index > PageCount) return;
            dto.PageIndex = index;
            // Only the page changes here; the state stays as the last BindGrid set it.
            grid.DataSource = controller.OnChangePage(dto);
            lblPage.Text = dto.PageIndex + "/" + PageCount;
        }

        private void Run(string code, string name)
        {
            // Maps each selected record's id to its current download state, which the action
            // receives together with the id list below.
            dto.DicDownloadDetailIdAndDownloadState = grid.SelectedRows.Cast<DataGridViewRow>().Select(r => ((DataRowView)r.DataBoundItem).Row)
                .ToDictionary(r => DataConvert.ToInt(r["id"]), r => (DownloadStateEnum)DataConvert.ToInt(r["state"]));
            dto.LstDownloadDetailIds = dto.DicDownloadDetailIdAndDownloadState.Keys.ToList();
            // With nothing selected no action runs.
            if (dto.LstDownloadDetailIds.Count == 0) return;
            U.Run(this, controller, code, name, dto);
            // Reloads so the records show their new states.
            BindGrid();
        }
    }
}
