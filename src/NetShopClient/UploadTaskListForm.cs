/*
 * Shows upload tasks page by page, filtered by shop, content type and upload node, and runs
 * actions on the selected rows through PlatformFormUtil.Start. The query DTO keeps the filters,
 * the current page and the last refresh time across calls. ShowPage refills the query and reloads
 * the page. RefreshGrid reuses it, so the controller can return the rows changed and deleted since
 * that time. After each action the current page is reloaded, and starting tasks can open the
 * upload browser and wait for it to close.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The upload tasks, page by page, by shop (with how many each has not sent), content and
    /// node: start (the started tasks are then sent one after another in the upload browser),
    /// stop, delete, the details of a task that gathers many records, and the refresh with the
    /// upload message.
    /// </summary>
    public class UploadTaskListForm : Form
    {
        private readonly UploadTaskListController controller = new UploadTaskListController();
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly ComboBox cboContent = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
        private readonly ComboBox cboNode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private readonly Label lblPage = new Label { AutoSize = true };
        private readonly Label lblMsg = new Label { Dock = DockStyle.Bottom, Height = 20 };
        private readonly UploadTaskListDTO query = new UploadTaskListDTO();
        private DataTable tasks;

        public UploadTaskListForm()
        {
            Text = "上传任务列表";
            Width = 1000;
            Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            cboContent.Items.AddRange(new object[] { "全部", "商品", "订单" });
            cboContent.SelectedIndex = 0;
            cboNode.Items.AddRange(new object[] { "全部", "未上传", "上传成功", "上传失败" });
            // The page opens on the not-uploaded node. The node index is cast straight to
            // NodeUploadStateEnum, so the item order must match that enum.
            cboNode.SelectedIndex = 1;

            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(new Label { Text = "店铺", AutoSize = true });
            top.Controls.Add(cboShop);
            top.Controls.Add(cboContent);
            top.Controls.Add(cboNode);
            top.Controls.Add(U.NewButton("查询", () => ShowPage(1)));
            top.Controls.Add(U.NewButton("上一页", () => ShowPage(query.PageIndex - 1)));
            top.Controls.Add(lblPage);
            top.Controls.Add(U.NewButton("下一页", () => ShowPage(query.PageIndex + 1)));
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.Add(U.NewButton("开始", Begin));
            bottom.Controls.Add(U.NewButton("停止", () => RunOnSelected("stop", "停止", SelectedStates())));
            bottom.Controls.Add(U.NewButton("删除", Delete));
            bottom.Controls.Add(U.NewButton("明细", OpenDetail));
            bottom.Controls.Add(U.NewButton("刷新", RefreshGrid));
            Controls.Add(grid);
            Controls.Add(bottom);
            Controls.Add(lblMsg);
            Controls.Add(top);
            // Shops must load before the first page, because ShowPage reads the selected shop
            // item.
            Load += (s, e) => { LoadShops(); ShowPage(1); };
        }

        private void LoadShops()
        {
            cboShop.Items.Clear();
            cboShop.Items.Add(new ProductListForm.Item(0, "全部店铺"));
            foreach (Entity shop in controller.GetShopList())
            {
                int id = shop.GetInt("id");
                // Each label carries the shop's count from GetUploadCount, fetched once per shop
                // on every reload.
                cboShop.Items.Add(new ProductListForm.Item(id, shop.GetString("name") + "(" + controller.GetUploadCount(id) + ")"));
            }
            cboShop.SelectedIndex = 0;
        }

        private void ShowPage(int pageIndex)
        {
            int shopId = ((ProductListForm.Item)cboShop.SelectedItem).Id;
            // Id 0 is the all-shops entry and sends null, meaning no shop filter.
            query.ShopId = shopId == 0 ? null : shopId.ToString();
            // Index 0 means all and sends null; otherwise the index itself is sent as the type
            // string, "1" for products and "2" for orders.
            query.ContentType = cboContent.SelectedIndex == 0 ? null : cboContent.SelectedIndex.ToString();
            query.UploadState = (NodeUploadStateEnum)cboNode.SelectedIndex;
            int count = 0;
            controller.OnChangePageCount(query, ref count);
            // This is ceiling division with at least one page. With 45 tasks and a page size of
            // 20, (45 + 19) / 20 = 3 pages; 0 tasks still give 1 page.
            int pageCount = Math.Max(1, (count + query.PageSize - 1) / query.PageSize);
            // The requested page is clamped to 1..pageCount, so the previous button on page 1 and
            // the next button on the last page reload the same page.
            query.PageIndex = Math.Max(1, Math.Min(pageIndex, pageCount));
            // The count is queried before the page, so the clamp above uses the current total.
            controller.OnChangePage(query, ref tasks);
            query.RefreshTime = DateTime.Now;
            grid.DataSource = tasks;
            ShowColumns(grid);
            lblPage.Text = "第" + query.PageIndex + "/" + pageCount + "页 共" + count + "个";
            string msg = null;
            controller.OnShowUploadMsg(ref msg);
            lblMsg.Text = msg;
        }

        private void RefreshGrid()
        {
            DataTable changed = null, deleted = null;
            string msg = null;
            // Through ref, the controller fills the task table, the message, and the changed and
            // deleted rows. Their row counts are appended to the message.
            controller.OnRefreshGrid(query, ref tasks, ref msg, ref changed, ref deleted);
            query.RefreshTime = DateTime.Now;
            grid.DataSource = tasks;
            ShowColumns(grid);
            lblMsg.Text = msg + "  (状态变化" + changed.Rows.Count + "个，删除" + deleted.Rows.Count + "个)";
            // Shop counts can change on a refresh, so the shop list is rebuilt as well.
            LoadShopCounts();
        }

        /// <summary>
        /// Maps data column names to headers; ShowColumns hides any column not listed here.
        /// </summary>
        private static readonly Dictionary<string, string> Headers = new Dictionary<string, string>
        {
            { "id", "编号" }, { "shopName", "店铺" }, { "dataName", "数据" }, { "operateName", "操作" }, { "uploadStateName", "状态" },
            { "uploadFailMsg", "失败原因" }, { "createTime", "创建时间" }, { "modifyTime", "修改时间" }
        };

        /// <summary>
        /// Shows the columns of a task or detail list that mean something to the user.
        /// </summary>
        internal static void ShowColumns(DataGridView grid)
        {
            foreach (DataGridViewColumn column in grid.Columns)
            {
                column.Visible = Headers.ContainsKey(column.DataPropertyName);
                if (column.Visible) column.HeaderText = Headers[column.DataPropertyName];
            }
        }

        private void LoadShopCounts()
        {
            int selected = cboShop.SelectedIndex;
            LoadShops();
            // LoadShops resets the choice to all shops, so the earlier index is restored; the
            // items themselves are new objects with fresh labels.
            cboShop.SelectedIndex = selected;
        }

        private List<DataRow> SelectedRows()
        {
            return grid.SelectedRows.Cast<DataGridViewRow>().Select(r => ((DataRowView)r.DataBoundItem).Row).ToList();
        }

        private Dictionary<int, UploadStateEnum> SelectedStates()
        {
            // Maps each selected task's id to its upload state as read from its row.
            return SelectedRows().ToDictionary(r => DataConvert.ToInt(r["id"]), r => (UploadStateEnum)DataConvert.ToInt(r["uploadState"]));
        }

        private bool RunOnSelected(string code, string name, object arg)
        {
            NetShop.Common.ExcResult r = U.Start(this, controller, code, name, arg);
            if (!r.ExcSuc)
            {
                MessageBox.Show(this, r.Ex.Message, Text);
            }
            // The page is reloaded even when the action failed, so the grid shows the states after
            // the attempt.
            ShowPage(query.PageIndex);
            return r.ExcSuc;
        }

        /// <summary>
        /// Starts the chosen tasks, then sends those now started, the oldest first. A task that
        /// gathers many records (an Amazon shop's) is not sent from here.
        /// </summary>
        private void Begin()
        {
            // The ids are captured before the action, because RunOnSelected reloads the page and
            // the selection goes with it.
            List<int> ids = SelectedStates().Keys.ToList();
            RunOnSelected("begin", "开始", SelectedStates());
            // Started tasks are looked up in the reloaded table, so a started task no longer on
            // the current page is not sent.
            List<int> started = tasks.Rows.Cast<DataRow>()
                .Where(r => ids.Contains(DataConvert.ToInt(r["id"])) && DataConvert.ToInt(r["uploadState"]) == (int)UploadStateEnum.UPLOADWAIT && DataConvert.ToInt(r["uploadEntityId"]) > 0)
                .Select(r => DataConvert.ToInt(r["id"])).OrderBy(id => id).ToList();
            if (started.Count == 0) return;
            // Modal: this form waits until the upload browser closes, then reloads the page to
            // show the new states.
            using (UploadOnlineForm f = new UploadOnlineForm(started))
            {
                f.ShowDialog(this);
            }
            ShowPage(query.PageIndex);
        }

        private void Delete()
        {
            if (grid.SelectedRows.Count == 0 || MessageBox.Show(this, "删除所选任务？", Text, MessageBoxButtons.YesNo) != DialogResult.Yes) return;
            // The selected rows themselves are passed to the delete action, after the user
            // confirms.
            RunOnSelected("delete", "删除", SelectedRows());
        }

        private void OpenDetail()
        {
            List<DataRow> rows = SelectedRows();
            if (rows.Count == 0) return;
            // Only the first selected task's details are opened; the page is reloaded after that
            // form closes.
            using (UploadDetailForm f = new UploadDetailForm(DataConvert.ToInt(rows[0]["id"])))
            {
                f.ShowDialog(this);
            }
            ShowPage(query.PageIndex);
        }
    }
}
