/*
 * Lists the user's orders and runs jobs on the selected ones. The query DTO holds the advanced
 * filters. Every BindGrid writes the shop, state and type from the top lists into it, runs the
 * query under a progress window, and reorders the grid columns by the stored layout. After each
 * binding, ApplyColumns applies that layout to the grid's columns. Tools that open a window query
 * again when it closes, while marking tools refresh only the affected rows. AfterBindingGrid and
 * AfterRefresh, although part of the view interface, are called by the form itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopClientIView;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The order list: the user's orders by shop, state and query, with the counts per state, the
    /// grid's column layout, and every order job of the selected orders.
    /// </summary>
    public class OrderListForm : Form, IOrderListView
    {
        /// <summary>
        /// Together with the form name, identifies the stored column layout of this grid.
        /// </summary>
        private const string GridName = "gridOrders";
        private readonly OrderListController controller = new OrderListController();
        private readonly OrderListPresenter presenter;
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly ComboBox cboState = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly ComboBox cboType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 100 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private readonly ContextMenuStrip columnMenu = new ContextMenuStrip();
        private readonly Label lblCounts = new Label { Dock = DockStyle.Bottom, Height = 22 };
        /// <summary>
        /// Filters of the current query; the query button resets it and the advanced query replaces
        /// it.
        /// </summary>
        private OrderListDTO query = new OrderListDTO();
        /// <summary>
        /// The stored column settings, with columnName and sortIndex. They are loaded at form load
        /// and read by every binding, so they must be set before the first BindGrid.
        /// </summary>
        private DataTable columns;

        public OrderListForm()
        {
            presenter = new OrderListPresenter(this);
            Text = "订单列表";
            Width = 1100;
            Height = 640;
            StartPosition = FormStartPosition.CenterParent;
            Button btnQuery = new Button { Text = "查询", AutoSize = true };
            Button btnAdvanced = new Button { Text = "高级查询", AutoSize = true };
            // A plain query drops every advanced filter and keeps only the three top lists.
            btnQuery.Click += (s, e) => { query = new OrderListDTO(); BindGrid(); };
            btnAdvanced.Click += (s, e) => AdvancedQuery();
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "店铺", AutoSize = true }, cboShop, new Label { Text = "状态", AutoSize = true }, cboState, cboType, btnQuery, btnAdvanced });
            ToolStrip tools = new ToolStrip { Dock = DockStyle.Top };
            AddTool(tools, "详情", () => OpenOne(r => new OrderDetailForm(Id(r))));
            AddTool(tools, "备注", () => OpenOne(r => new OrderRemarkForm(Id(r))));
            AddTool(tools, "批量备注", () => OpenMany(rows => new OrderBatchRemarkForm(rows)));
            AddTool(tools, "批量修改", () => OpenMany(rows => new BatchBillEditForm(rows.Select(Id).ToList())));
            AddTool(tools, "评价", () => OpenMany(rows => new OrderAppraiseForm(rows)));
            AddTool(tools, "填写运单号", () => OpenMany(rows => new LogisticsNoForm(rows)));
            AddTool(tools, "发货", () => OpenMany(rows => new DeliveryForm(rows)));
            AddTool(tools, "打印快递单/发货单", () => OpenMany(rows => new DeliveryAndLogisticsPrintForm(rows.Select(Id))));
            AddTool(tools, "高级打印快递单", () => OpenOne(r => new LogisiticsBillAdvancedPrintForm(r)));
            AddTool(tools, "改价", () => OpenOne(r => new EditOrderPriceForm(Id(r))));
            AddTool(tools, "关闭交易", () => OpenOne(r => new CloseOrderProductForm(Id(r))));
            AddTool(tools, "延长收货", () => OpenOne(r => new DealyTimeForm(Id(r))));
            // The ids go joined by commas for print marking and as a list for invoice marking.
            AddTool(tools, "标记已打印", () => OnSelected(ids => controller.ModifyPrint(string.Join(",", ids))));
            AddTool(tools, "标记已开发票", () => OnSelected(ids => controller.UpdateInvoice(ids)));
            AddTool(tools, "导出", Export);
            AddTool(tools, "删除", Delete);
            AddTool(tools, "投诉", () => OpenOne(r => new ComplainForm(DataConvert.ToInt(r["shopId"]), Id(r))));
            // Asks the presenter for the complaint number of the selected order with the lowest
            // id.
            AddTool(tools, "查看维权", () => { DataRow row = Selected().FirstOrDefault(); if (row != null) presenter.OnClickAleadyComplaint(DataConvert.ToString(row["orderCode"])); });
            AddTool(tools, "下载订单", NewDownload);
            // Works on the chosen shop and queries again when the window closes.
            AddTool(tools, "更新订单状态", () => { using (UpdateTradeForm f = new UpdateTradeForm(SelectedShopId())) f.ShowDialog(this); BindGrid(); });
            grid.ContextMenuStrip = columnMenu;
            grid.DataBindingComplete += (s, e) => ApplyColumns();
            // Opens the detail of the selected order with the lowest id, which is the clicked
            // order when it is the only one selected.
            grid.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) OpenOne(r => new OrderDetailForm(Id(r))); };
            Controls.Add(grid);
            Controls.Add(lblCounts);
            Controls.Add(tools);
            Controls.Add(top);
            Load += (s, e) => OnFormLoad();
        }

        private static void AddTool(ToolStrip tools, string text, Action action)
        {
            // The tool item's click runs the given action.
            tools.Items.Add(text, null, (s, e) => action());
        }

        private static int Id(DataRow row)
        {
            return DataConvert.ToInt(row["id"]);
        }

        private void OnFormLoad()
        {
            U.BindAll(cboShop, controller.GetAllShopInfo(), "name", "全部店铺");
            DataTable states = new DataTable();
            states.Columns.Add("value", typeof(int));
            states.Columns.Add("name", typeof(string));
            // -1 stands for every state and comes before one entry per order state.
            states.Rows.Add(-1, "全部状态");
            foreach (KeyValuePair<OrderStatusEnum, string> s in OrderStateDictionary.Instance) states.Rows.Add((int)s.Key, s.Value);
            U.Bind(cboState, states, "name", "value");
            // The index is sent as the online order type: 0 for ordinary orders, 1 for refund
            // orders.
            cboType.Items.AddRange(new object[] { "普通订单", "退款订单" });
            cboType.SelectedIndex = 0;
            int gridViewId = 0;
            // The layout is looked up by grid name and form name; the id returned through
            // gridViewId is not used here.
            columns = controller.GetGridViewColumns(GridName, "OrderListForm", ref gridViewId);
            // Wires the column menu to the stored settings, the controller's save method and
            // ApplyColumns.
            U.AddColumnChoices(columnMenu, columns, controller.OnSaveGridColumns, ApplyColumns);
            BindGrid();
        }

        private int SelectedShopId()
        {
            return DataConvert.ToInt(cboShop.SelectedValue);
        }

        /// <summary>
        /// Lists the orders of the chosen shop, state and type (and of the advanced query, when
        /// one was made) and shows the counts per state of the shop.
        /// </summary>
        public void BindGrid()
        {
            query.ShopId = SelectedShopId();
            query.State = DataConvert.ToInt(cboState.SelectedValue);
            query.OnlineOrderType = cboType.SelectedIndex;
            int sysId = 0;
            // Gets the platform id of the chosen shop; QQBuy shops use their own query code.
            controller.OnChangeButtonState(query.ShopId, ref sysId);
            controller.ExcCode = sysId == (int)NetShopEngine.SysInfoEnum.QQBuy ? "GetBindingGridForQQ" : "GetBindingGrid";
            controller.ExcName = "订单列表";
            controller.ExcText = "正在查询订单...";
            // On failure the grid and the counts stay as they were.
            NetShop.Common.ExcResult result = ProgressForm.Run(this, controller, new object[] { query });
            if (!result.ExcSuc)
            {
                MessageBox.Show(this, "查询订单失败：" + result.Ex.Message);
                return;
            }
            AfterBindingGrid((DataTable)result.ResultList[0]);
            DataTable counts = controller.OnGetOrderListCountInfo(query.ShopId);
            // The total is counted for the shop alone, so it ignores the state, type and advanced
            // filters. The per-state part follows, e.g. a total of 120 followed by each state name
            // with its count.
            lblCounts.Text = "共 " + controller.GetOrderByOrderListDTOCount(new OrderListDTO { ShopId = query.ShopId }) + " 个订单  "
                + string.Join("  ", counts.Rows.Cast<DataRow>().Select(r => r["stateName"] + ": " + r["orderCount"]));
        }

        private void ApplyColumns()
        {
            if (columns == null) return;
            foreach (DataGridViewColumn col in grid.Columns)
            {
                // Finds the setting whose columnName equals the column's data property, ignoring
                // case; a column without a setting passes null.
                DataRow c = columns.Rows.Cast<DataRow>().FirstOrDefault(r => string.Equals(DataConvert.ToString(r["columnName"]), col.DataPropertyName, StringComparison.OrdinalIgnoreCase));
                U.ShowColumn(col, c);
            }
        }

        private void AdvancedQuery()
        {
            using (OrderQueryForm f = new OrderQueryForm())
            {
                // Only an OK result replaces the query.
                if (f.ShowDialog(this) != DialogResult.OK) return;
                query = f.Query;
                // The lists are set to the query's shop and state first, because BindGrid reads
                // those two back from the lists.
                cboShop.SelectedValue = query.ShopId;
                cboState.SelectedValue = query.State;
                BindGrid();
            }
        }

        private List<DataRow> Selected()
        {
            // Sorted by order id, so the first entry is the lowest id, not the row clicked first.
            return grid.SelectedRows.Cast<DataGridViewRow>().Select(r => ((DataRowView)r.DataBoundItem).Row).OrderBy(Id).ToList();
        }

        private void OpenOne(Func<DataRow, Form> open)
        {
            // Opens a modal window for the first selected order and queries again when it closes,
            // whatever the window did.
            DataRow row = Selected().FirstOrDefault();
            if (row == null)
            {
                MessageBox.Show(this, "请选择订单");
                return;
            }
            using (Form f = open(row)) f.ShowDialog(this);
            BindGrid();
        }

        private void OpenMany(Func<List<DataRow>, Form> open)
        {
            List<DataRow> rows = Selected();
            if (rows.Count == 0)
            {
                MessageBox.Show(this, "请选择订单");
                return;
            }
            using (Form f = open(rows)) f.ShowDialog(this);
            BindGrid();
        }

        private void OnSelected(Action<List<string>> action)
        {
            // Ids as text, in id order; nothing runs without a selection.
            List<string> ids = Selected().Select(r => Id(r).ToString()).ToList();
            if (ids.Count == 0) return;
            action(ids);
            string refreshed = string.Join(",", ids);
            DataTable dt = null;
            // Only the affected orders are fetched again and written into their rows, with no full
            // query.
            controller.OnRefresh(refreshed, ref dt);
            AfterRefresh(dt);
        }

        private void Delete()
        {
            List<DataRow> rows = Selected();
            // Asks for confirmation, showing the number of orders, before deleting.
            if (rows.Count == 0 || MessageBox.Show(this, "删除选中的 " + rows.Count + " 个订单？", "删除", MessageBoxButtons.OKCancel) != DialogResult.OK) return;
            controller.DelOrders(string.Join(",", rows.Select(Id)));
            BindGrid();
        }

        private void Export()
        {
            List<DataRow> rows = Selected();
            if (rows.Count == 0) return;
            using (SaveFileDialog dlg = new SaveFileDialog { Filter = "CSV|*.csv", FileName = "订单.csv" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                // Fetches the export table for the selected ids, joined by commas.
                DataTable dt = controller.GetExportExcelOrder(string.Join(",", rows.Select(Id)), 0);
                StringBuilder sb = new StringBuilder();
                // Header names are written as they are. Each value is quoted with any inner quotes
                // doubled, so 5"x becomes "5""x".
                sb.AppendLine(string.Join(",", dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow r in dt.Rows) sb.AppendLine(string.Join(",", r.ItemArray.Select(v => "\"" + DataConvert.ToString(v).Replace("\"", "\"\"") + "\"")));
                // Encoding.UTF8 writes a byte order mark at the start of the file.
                File.WriteAllText(dlg.FileName, sb.ToString(), Encoding.UTF8);
            }
        }

        private void NewDownload()
        {
            List<DownloadTaskDTO> tasks = new List<DownloadTaskDTO>();
            // The shop list's bound table supplies every shop.
            foreach (DataRow shop in ((DataTable)cboShop.DataSource).Rows)
            {
                int shopId = DataConvert.ToInt(shop["id"]);
                // Shops with an id of 0 or less are skipped. When the chosen shop id is 0 every
                // shop gets a task; otherwise only the chosen one does. For example, shops 3 and 5
                // give two tasks with 0 chosen and one task with 5 chosen.
                if (shopId > 0 && (SelectedShopId() == 0 || SelectedShopId() == shopId)) tasks.Add(new DownloadTaskDTO { ShopId = shopId, ContentType = 2 });
            }
            controller.newDownload(tasks);
            MessageBox.Show(this, "已新建 " + tasks.Count + " 个订单下载任务");
        }

        public void AfterOnLoad(DataTable dtShoplist, DataTable dtColunmlist, DataTable sortColumn)
        {
            // Only the column settings are kept; the shop table and the sort table are not used.
            columns = dtColunmlist;
        }

        /// <summary>
        /// Shows the orders with the table's columns in the grid's column order.
        /// </summary>
        public void AfterBindingGrid(DataTable dt)
        {
            int index = 0;
            // Settings are taken in sortIndex order, and each matching column moves to the next
            // position; columns without a setting end up after them. With sortIndex 1 for b and 2
            // for a, b goes to position 0 and a to position 1.
            foreach (DataRow c in columns.Rows.Cast<DataRow>().OrderBy(r => DataConvert.ToInt(r["sortIndex"])))
            {
                DataColumn col = dt.Columns[DataConvert.ToString(c["columnName"])];
                // A setting for a column missing from the result is skipped without taking a
                // position.
                if (col != null) col.SetOrdinal(index++);
            }
            grid.DataSource = dt;
        }

        public void AfterChangePageCount(int pageCount)
        {
        }

        public void AfterCheckOrderDetail(string url, int shopId)
        {
            // Shows the detail address as text.
            MessageBox.Show(this, url);
        }

        public void AfterChangeButtonState(int sysId)
        {
        }

        /// <summary>
        /// Puts the refreshed orders in place of their rows.
        /// </summary>
        public void AfterRefresh(DataTable dt)
        {
            DataTable shown = grid.DataSource as DataTable;
            // Nothing is refreshed before the first binding.
            if (shown == null) return;
            // Each fresh row overwrites the shown row with the same id, column by column by name;
            // fresh rows that are not shown are skipped.
            foreach (DataRow fresh in dt.Rows)
            {
                DataRow row = shown.Rows.Cast<DataRow>().FirstOrDefault(r => Id(r) == Id(fresh));
                if (row == null) continue;
                foreach (DataColumn c in dt.Columns) row[c.ColumnName] = fresh[c];
            }
        }

        public void AfterClickAleadyComplaint(string complaintNo)
        {
            // An empty number means the order has no complaint.
            MessageBox.Show(this, string.IsNullOrEmpty(complaintNo) ? "该订单没有维权单" : "维权单号：" + complaintNo);
        }
    }
}
