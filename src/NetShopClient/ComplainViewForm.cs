/*
 * Lists complaints page by page, filtered by shop and order code. The user can answer a complaint,
 * open its message history, delete complaints or unuploaded answers, and start complaint
 * downloads. Results come back through the public After methods, and the three list ones all end
 * in ShowPage, which stores the total count used for paging. Selecting a row loads that
 * complaint's order products and passes its id to getDoComplainOperation.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The complaints about the user's orders, page by page, with the chosen complaint's order
    /// products; answering, its messages, deleting, and complaint downloads.
    /// </summary>
    public class ComplainViewForm : Form, IComplainViewView
    {
        private const int PageSize = 20;
        private readonly ComplainViewPresenter presenter;
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly TextBox txtOrderCode = new TextBox { Width = 140 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private readonly DataGridView gridProducts = new DataGridView { Dock = DockStyle.Bottom, Height = 110, ReadOnly = true, AllowUserToAddRows = false };
        private readonly Label lblPage = new Label { AutoSize = true };
        private readonly TextBox txtAnswer = new TextBox { Width = 260 };
        private readonly CheckBox chkUpload = new CheckBox { Text = "上传到网店", AutoSize = true, Checked = true };
        private readonly Button btnAnswer = new Button { Text = "答复", AutoSize = true, Visible = false };
        private readonly Button btnHistory = new Button { Text = "沟通记录", AutoSize = true, Visible = false };
        /// <summary>
        /// A Query click replaces this with Query(1), while paging only changes its PageIndex.
        /// Previous and next therefore keep the filter of that click, even if the shop or order
        /// code box has been edited since.
        /// </summary>
        private ComplainViewDTO query = new ComplainViewDTO { PageIndex = 1, PageSize = PageSize };
        /// <summary>
        /// This is the total row count of the last list result, set in ShowPage, and ChangePage
        /// uses it as the upper bound.
        /// </summary>
        private int count;

        public ComplainViewForm()
        {
            presenter = new ComplainViewPresenter(this);
            Text = "投诉管理";
            Width = 1000;
            Height = 620;
            StartPosition = FormStartPosition.CenterParent;
            Button btnQuery = new Button { Text = "查询", AutoSize = true };
            Button btnPrev = new Button { Text = "上一页", AutoSize = true };
            Button btnNext = new Button { Text = "下一页", AutoSize = true };
            Button btnDelete = new Button { Text = "删除", AutoSize = true };
            Button btnDelAnswer = new Button { Text = "删除未上传的答复", AutoSize = true };
            Button btnDownload = new Button { Text = "下载投诉", AutoSize = true };
            btnQuery.Click += (s, e) => { query = Query(1); presenter.BindGridView(query); };
            btnPrev.Click += (s, e) => ChangePage(query.PageIndex - 1);
            btnNext.Click += (s, e) => ChangePage(query.PageIndex + 1);
            btnDelete.Click += (s, e) => Delete();
            btnAnswer.Click += (s, e) => presenter.newComplainOperation(new ComplainViewDTO { ComplainId = SelectedId(), Content = txtAnswer.Text }, chkUpload.Checked);
            // The dialog is modal, and the page is fetched again after it closes so it reflects
            // messages added there.
            btnHistory.Click += (s, e) => { using (ComplainMessageForm f = new ComplainMessageForm(SelectedId())) f.ShowDialog(this); presenter.BindGridView(query); };
            btnDelAnswer.Click += (s, e) => { if (SelectedId() > 0) { presenter.delComplainOperation(SelectedId()); presenter.BindGridView(query); } };
            btnDownload.Click += (s, e) => NewDownload();
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "店铺", AutoSize = true }, cboShop, new Label { Text = "订单编号", AutoSize = true }, txtOrderCode, btnQuery,
                btnPrev, lblPage, btnNext, btnDelete, btnDownload });
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.AddRange(new Control[] { new Label { Text = "答复内容", AutoSize = true }, txtAnswer, chkUpload, btnAnswer, btnHistory, btnDelAnswer });
            grid.SelectionChanged += (s, e) => OnSelect();
            GridHeaders.Apply(grid, "shopName", "店铺", "orderCode", "订单编号", "complainCode", "投诉单号", "complainType", "投诉类型", "complainStateName", "状态",
                "buyerNick", "买家", "content", "投诉内容", "messageCount", "留言数", "createTime", "投诉时间");
            GridHeaders.Apply(gridProducts, "productName", "商品", "productSellProperty", "属性", "price", "单价", "nums", "数量", "curTotalPrice", "实收款");
            // The Fill grid is added first because WinForms docks later-added controls first. The
            // top panel, the bottom panel and the product grid take their edges, and the complaint
            // grid fills what is left.
            Controls.Add(grid);
            Controls.Add(gridProducts);
            Controls.Add(bottom);
            Controls.Add(top);
            // Shops are requested before the first page, which uses the initial query that sets
            // only page 1 and the page size.
            Load += (s, e) => { presenter.getShopData(); presenter.OnLoad(query); };
        }

        private ComplainViewDTO Query(int pageIndex)
        {
            return new ComplainViewDTO { ShopId = DataConvert.ToInt(cboShop.SelectedValue), OrderCode = txtOrderCode.Text, PageIndex = pageIndex, PageSize = PageSize };
        }

        private void ChangePage(int pageIndex)
        {
            // A page is valid when pageIndex is at least 1 and its first row, (pageIndex - 1) *
            // 20, lies below count. With count 45, page 3 starts at row 40 and loads, while page 4
            // would start at 60 and is refused. With count 0 neither button moves.
            if (pageIndex < 1 || (pageIndex - 1) * PageSize >= count) return;
            query.PageIndex = pageIndex;
            presenter.OnChangePage(query);
        }

        private DataRow Selected()
        {
            // The cast needs the grid bound to a DataTable, as ShowPage does, and with no current
            // row the method returns null.
            return grid.CurrentRow == null ? null : ((DataRowView)grid.CurrentRow.DataBoundItem).Row;
        }

        private int SelectedId()
        {
            DataRow row = Selected();
            return row == null ? 0 : DataConvert.ToInt(row["id"]);
        }

        private void OnSelect()
        {
            DataRow row = Selected();
            // With no current row the method returns early; ShowPage clears the product grid and
            // the buttons for the empty case.
            if (row == null) return;
            presenter.GetOrderProduct(DataConvert.ToString(row["orderCode"]));
            presenter.getDoComplainOperation(DataConvert.ToInt(row["id"]));
        }

        private void Delete()
        {
            // The ids of every selected row are joined by commas, so rows with id 3 and 7 give
            // "3,7". Nothing happens when no row is selected or when Cancel is pressed.
            List<string> ids = grid.SelectedRows.Cast<DataGridViewRow>().Select(r => DataConvert.ToString(((DataRowView)r.DataBoundItem).Row["id"])).ToList();
            if (ids.Count == 0 || MessageBox.Show(this, "删除选中的 " + ids.Count + " 条投诉？", "删除", MessageBoxButtons.OKCancel) != DialogResult.OK) return;
            presenter.delComplainData(string.Join(",", ids));
        }

        private void NewDownload()
        {
            // The shop list's data source is handed over as a DataTable, so the shops must already
            // be bound. Cancel leaves without creating tasks.
            using (DownloadComplainForm f = new DownloadComplainForm((DataTable)cboShop.DataSource))
            {
                if (f.ShowDialog(this) != DialogResult.OK) return;
                IList<DownloadTaskDTO> tasks = f.Tasks;
                presenter.newDownload(tasks);
                MessageBox.Show(this, "已新建 " + tasks.Count + " 个投诉下载任务");
            }
        }

        private void ShowPage(DataTable dt, int count)
        {
            this.count = count;
            grid.DataSource = dt;
            // lblPage reads query.PageIndex, which ChangePage sets before asking for the page,
            // giving for example "第3页 共45条".
            lblPage.Text = "第" + query.PageIndex + "页 共" + count + "条";
            // With no rows there is no current row, so OnSelect returns early and would leave the
            // previous complaint's products and buttons showing; they are cleared here instead.
            if (dt.Rows.Count == 0)
            {
                gridProducts.DataSource = null;
                AfterbindComplainButton(false, false);
            }
        }

        public void AfterLoad(DataTable dt, int count)
        {
            ShowPage(dt, count);
        }

        public void AfterBindShop(DataTable dt)
        {
            // Only the id and name columns are copied into a new table before binding, and the
            // text 全部店铺 is passed along.
            U.BindAll(cboShop, dt.DefaultView.ToTable(false, "id", "name"), "name", "全部店铺");
        }

        public void AfterBindGridView(DataTable dt, int count)
        {
            ShowPage(dt, count);
        }

        public void AfterChangePage(DataTable dt, int count)
        {
            ShowPage(dt, count);
        }

        public void AfterBindOrderProduct(DataTable dt)
        {
            gridProducts.DataSource = dt;
        }

        public void AfterDelData(string result)
        {
            MessageBox.Show(this, result);
            presenter.BindGridView(query);
        }

        public void AfterbindComplainButton(bool newVisible, bool callHistoryVisible)
        {
            btnAnswer.Visible = newVisible;
            btnHistory.Visible = callHistoryVisible;
        }

        public void AfterNewComplainOperation(bool result)
        {
            if (!result)
            {
                MessageBox.Show(this, "请填写答复内容");
                return;
            }
            txtAnswer.Text = "";
            MessageBox.Show(this, chkUpload.Checked ? "答复已保存，并加入上传任务" : "答复已保存");
            presenter.BindGridView(query);
        }
    }
}
