/*
 * Lists courier bills a page at a time through LogisiticsBillListPresenter. The current query
 * object is shared state: the shop query and the advanced query replace it, the page buttons
 * change its PageIndex, and refreshes after adding or deleting run it again. Each full bind is
 * followed by a request for the total count, which with PageSize drives the page label and the
 * bounds of ChangePage. After a bill screen closes, only that bill's row is reloaded in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The courier bills of the user's shops, a page at a time, by shop or by a query; adding,
    /// showing, deleting and printing them. The grid's columns are those the user chose.
    /// </summary>
    public class LogisiticsBillListForm : Form, ILogisiticsBillListView
    {
        /// <summary>
        /// Rows per page, used in every query and in the page count.
        /// </summary>
        private const int PageSize = 50;
        private readonly LogisiticsBillListPresenter presenter;
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private readonly ContextMenuStrip columnMenu = new ContextMenuStrip();
        private readonly Label lblCount = new Label { AutoSize = true };
        private LogisiticsBillListDTO query = new LogisiticsBillListDTO { PageIndex = 1, PageSize = PageSize };
        /// <summary>
        /// shownColumns holds the saved column order and columns the settings of each column; both
        /// arrive in AfterOnLoad.
        /// </summary>
        private DataTable shownColumns;
        private DataTable columns;
        private int count;

        public LogisiticsBillListForm()
        {
            presenter = new LogisiticsBillListPresenter(this);
            Text = "快递单";
            Width = 1100;
            Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            Button btnQuery = new Button { Text = "查询", AutoSize = true };
            Button btnAdvanced = new Button { Text = "高级查询", AutoSize = true };
            Button btnPrev = new Button { Text = "上一页", AutoSize = true };
            Button btnNext = new Button { Text = "下一页", AutoSize = true };
            // A new query keeps only the shop and starts again at page 1.
            btnQuery.Click += (s, e) => { query = new LogisiticsBillListDTO { ShopId = DataConvert.ToInt(cboShop.SelectedValue), PageIndex = 1, PageSize = PageSize }; presenter.OnBindingGrid(query); };
            btnAdvanced.Click += (s, e) => AdvancedQuery();
            btnPrev.Click += (s, e) => ChangePage(-1);
            btnNext.Click += (s, e) => ChangePage(1);
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "店铺", AutoSize = true }, cboShop, btnQuery, btnAdvanced, btnPrev, btnNext, lblCount });
            ToolStrip tools = new ToolStrip { Dock = DockStyle.Top };
            // After the add dialog closes, the current query runs again so new bills show.
            tools.Items.Add("新建", null, (s, e) => { using (LogisiticsBillAddForm f = new LogisiticsBillAddForm()) f.ShowDialog(this); presenter.OnBindingGrid(query); });
            tools.Items.Add("详情", null, (s, e) => OpenOne(id => new LogisiticsBillDetailForm(id)));
            tools.Items.Add("打印", null, (s, e) => OpenOne(id => new LogisiticsBillPrintForm(id)));
            tools.Items.Add("高级打印", null, (s, e) => OpenOne(id => new LogisiticsBillAdvancedPrintForm(id)));
            tools.Items.Add("打印发货清单", null, (s, e) => OpenOne(id => new DeleverBillPrintForm(id)));
            tools.Items.Add("删除", null, (s, e) => Delete());
            grid.ContextMenuStrip = columnMenu;
            // Each bind recreates the grid's columns, so visibility, headers and order are applied
            // again after every bind.
            grid.DataBindingComplete += (s, e) => ApplyColumns();
            grid.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) OpenOne(id => new LogisiticsBillDetailForm(id)); };
            Controls.Add(grid);
            Controls.Add(tools);
            Controls.Add(top);
            Load += (s, e) => presenter.OnLoad("gridBills", "LogisiticsBillListForm");
        }

        public void AfterOnLoad(DataTable shopListDt, DataTable sortDt, DataTable gridViewColumnDt, Exception ex)
        {
            if (ex != null) MessageBox.Show(this, "获取网店列表时出错：" + ex.Message);
            U.BindAll(cboShop, shopListDt, "name", "全部店铺");
            shownColumns = sortDt;
            columns = gridViewColumnDt;
            U.AddColumnChoices(columnMenu, columns ?? new DataTable(), presenter.OnSaveGridColumns, ApplyColumns);
            // The first page is requested only after the shops and column settings are in.
            presenter.OnBindingGrid(query);
        }

        /// <summary>
        /// Shows the chosen columns, in the saved order, under their headers.
        /// </summary>
        private void ApplyColumns()
        {
            if (columns == null) return;
            // With no saved order this list is empty and no DisplayIndex is changed.
            List<string> order = shownColumns == null ? new List<string>() : shownColumns.Rows.Cast<DataRow>().Select(r => DataConvert.ToString(r["columnName"])).ToList();
            foreach (DataGridViewColumn col in grid.Columns)
            {
                // A column with no settings row is passed to ShowColumn as null.
                DataRow c = columns.Rows.Cast<DataRow>().FirstOrDefault(r => DataConvert.ToString(r["columnName"]) == col.Name);
                U.ShowColumn(col, c);
                int index = order.IndexOf(col.Name);
                // DisplayIndex is capped at the last position: a saved position 12 in a 10-column
                // grid becomes 9.
                if (index >= 0) col.DisplayIndex = Math.Min(index, grid.Columns.Count - 1);
            }
        }

        public void AfterBindingGrid(DataTable dt, Exception ex)
        {
            if (ex != null) MessageBox.Show(this, "获取快递单列表时出错：" + ex.Message);
            grid.DataSource = dt;
            // A full bind also fetches the total; AfterChangePage keeps the total it had.
            presenter.OnChangePageCount();
        }

        public void AfterChangePage(DataTable dt, Exception ex)
        {
            if (ex != null) MessageBox.Show(this, "获取快递单列表时出错：" + ex.Message);
            grid.DataSource = dt;
            ShowCount();
        }

        public void AfterChangePageCount(int count, Exception ex)
        {
            this.count = count;
            ShowCount();
        }

        private void ShowCount()
        {
            // The page count rounds up and is at least 1: 0 bills give 1 page, 101 give 3.
            lblCount.Text = "共 " + count + " 个快递单，第 " + query.PageIndex + "/" + Math.Max(1, (count + PageSize - 1) / PageSize) + " 页";
        }

        private void ChangePage(int step)
        {
            int page = query.PageIndex + step;
            // Refuses page 0 and any page that starts past the last bill: with 120 bills page 3
            // starts at row 100 and is allowed, page 4 starts at 150 and is not.
            if (page < 1 || (page - 1) * PageSize >= count) return;
            query.PageIndex = page;
            presenter.OnChangePage(query);
        }

        private void AdvancedQuery()
        {
            using (LogisiticsBillQueryForm f = new LogisiticsBillQueryForm())
            {
                if (f.ShowDialog(this) != DialogResult.OK) return;
                // The dialog's query replaces the current one, reset to the first page and this
                // form's page size.
                query = f.Query;
                query.PageIndex = 1;
                query.PageSize = PageSize;
            }
            presenter.OnAdvancedQuery(query);
        }

        private int SelectedId()
        {
            // Only the first selected row counts; 0 means nothing is selected, and OpenOne then
            // stops.
            if (grid.SelectedRows.Count == 0) return 0;
            return DataConvert.ToInt(((DataRowView)grid.SelectedRows[0].DataBoundItem).Row["id"]);
        }

        /// <summary>
        /// Opens a screen of the chosen bill, then shows the bill again as it is now.
        /// </summary>
        private void OpenOne(Func<int, Form> open)
        {
            int id = SelectedId();
            if (id == 0) return;
            using (Form f = open(id)) f.ShowDialog(this);
            // The bill is reloaded even when the screen changed nothing.
            presenter.OnRefresh(id);
        }

        public void AfterRefresh(Entity ec, Exception ex)
        {
            // Nothing happens on an error, on a missing entity, or when the grid is not bound to a
            // DataTable.
            if (ex != null || ec == null || !(grid.DataSource is DataTable)) return;
            DataRow row = ((DataTable)grid.DataSource).Rows.Cast<DataRow>().FirstOrDefault(r => DataConvert.ToInt(r["id"]) == ec.GetInt("id"));
            if (row == null) return;
            foreach (DataColumn c in row.Table.Columns)
            {
                // Every column of the row is overwritten from the entity by column name, and a
                // null value becomes DBNull.
                row[c] = ec[c.ColumnName] ?? DBNull.Value;
            }
        }

        private void Delete()
        {
            // All selected rows are deleted in one call, their ids passed as strings.
            string[] ids = grid.SelectedRows.Cast<DataGridViewRow>().Select(r => DataConvert.ToString(((DataRowView)r.DataBoundItem).Row["id"])).ToArray();
            if (ids.Length == 0) return;
            if (MessageBox.Show(this, "删除选中的 " + ids.Length + " 个快递单？", "删除", MessageBoxButtons.YesNo) != DialogResult.Yes) return;
            presenter.OnDeleteBills(ids);
        }

        public void AfterDeleteBills(Exception ex)
        {
            if (ex != null) MessageBox.Show(this, "删除快递单失败：" + ex.Message);
            // The list is rebound whether or not the delete failed.
            presenter.OnBindingGrid(query);
        }
    }
}
