/*
 * Shows the results of the required-field checks in a grid and lets the user page through them,
 * query them, inspect a product and delete a result. There are two ways to fill the grid. The
 * query buttons call the controller directly and show the whole unpaged list. Paging goes through
 * the presenter, which reports back through AfterGridViewBing with the rows and the page count.
 * The fields pageIndex and totalPage are shared between LoadPage, ShowPage and the view callbacks,
 * and the next-page and previous-page buttons depend on them. Deleting a result through the
 * presenter comes back in AfterDelCompleteById, which reloads the current page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShopClientIView;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The incomplete products the required-field checks found: by shop, shop category and kind of
    /// check, or all of them page by page; a result is deleted once it is dealt with.
    /// </summary>
    public class CheckCompleteRsltForm : Form, ICheckCompleteRsltView
    {
        /// <summary>
        /// Rows requested per page by LoadPage.
        /// </summary>
        private const int PageSize = 20;
        private readonly CompleteController controller = new CompleteController();
        private readonly CheckCompleteRsltPresenter presenter;
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        private readonly ComboBox cboSort = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly ComboBox cboCheckType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
        private readonly Label lblPage = new Label { AutoSize = true };
        private readonly Label lblProduct = new Label { AutoSize = true };
        /// <summary>
        /// The page most recently requested, 1-based. LoadPage sets it before asking the presenter,
        /// so AfterGridViewBing sees the page it is answering.
        /// </summary>
        private int pageIndex = 1;
        /// <summary>
        /// Page count from the last paged load. It stays 0 until the first answer arrives, so until
        /// then ShowPage refuses every page.
        /// </summary>
        private int totalPage;

        public CheckCompleteRsltForm()
        {
            presenter = new CheckCompleteRsltPresenter(this);
            Text = "必填项检测结果";
            Width = 900;
            Height = 520;
            StartPosition = FormStartPosition.CenterParent;
            cboCheckType.Items.AddRange(new object[] { "检测全部商品", "检测所选商品" });
            cboCheckType.SelectedIndex = 0;
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(new Label { Text = "店铺", AutoSize = true });
            top.Controls.Add(cboShop);
            top.Controls.Add(new Label { Text = "分类", AutoSize = true });
            top.Controls.Add(cboSort);
            top.Controls.Add(cboCheckType);
            top.Controls.Add(U.NewButton("查询", Query));
            // Returns to the paged view, starting again from page 1.
            top.Controls.Add(U.NewButton("全部结果", () => LoadPage(1)));
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.Add(U.NewButton("上一页", () => ShowPage(pageIndex - 1)));
            bottom.Controls.Add(lblPage);
            bottom.Controls.Add(U.NewButton("下一页", () => ShowPage(pageIndex + 1)));
            bottom.Controls.Add(U.NewButton("删除结果", Delete));
            bottom.Controls.Add(lblProduct);
            Controls.Add(grid);
            Controls.Add(bottom);
            Controls.Add(top);
            // The categories depend on the chosen shop, so they are rebound each time the shop
            // changes.
            cboShop.SelectedIndexChanged += (s, e) => ShowSorts();
            grid.SelectionChanged += (s, e) => ShowProduct();
            Load += (s, e) =>
            {
                // Shops are bound before the first page is loaded.
                U.BindAll(cboShop, controller.GetAllShopInfoContainsLocalShop(), "name", "全部店铺");
                LoadPage(1);
            };
        }

        private void ShowSorts()
        {
            U.BindAll(cboSort, controller.GetShopSort(Convert.ToString(cboShop.SelectedValue)), "sortName", "全部分类");
        }

        private void Query()
        {
            // The combo values are passed as strings, and the check-type index is passed as is: 0
            // for all products, 1 for the chosen ones.
            IList<EntityCustom> list = controller.GetCheckCompleteInfo(Convert.ToString(cboShop.SelectedValue), Convert.ToString(cboSort.SelectedValue), cboCheckType.SelectedIndex);
            // Shows the whole result list without paging.
            Show(list);
            // The page label is cleared because this list is not paged.
            lblPage.Text = "";
        }

        private void ShowPage(int page)
        {
            // Ignores pages outside 1..totalPage. With totalPage 3, a next click on page 3 asks
            // for page 4 and does nothing.
            if (page >= 1 && page <= totalPage) LoadPage(page);
        }

        private void LoadPage(int page)
        {
            pageIndex = page;
            presenter.GetCheckCompleteInfo(page, PageSize);
        }

        private void Show(IList<EntityCustom> list)
        {
            // Columns added by name alone are string columns, so the id and state numbers are
            // stored as text.
            DataTable dt = new DataTable();
            foreach (string col in new[] { "id", "商品", "店铺", "缺少", "状态", "网址" })
            {
                dt.Columns.Add(col);
            }
            foreach (EntityCustom e in list)
            {
                dt.Rows.Add(e.GetInt("id"), e.GetString("name"), e.GetString("shopName"), e.GetString("invalidReason"), e.GetInt("state"), e.GetString("showUrl"));
            }
            grid.DataSource = dt;
        }

        private int SelectedId
        {
            // Returns 0 when no row is current. Callers treat 0 as no selection.
            get { return grid.CurrentRow == null ? 0 : DataConvert.ToInt(grid.CurrentRow.Cells["id"].Value); }
        }

        private void ShowProduct()
        {
            // The product is looked up again on every selection change. With no selection the
            // label is blanked.
            Entity product = SelectedId == 0 ? null : presenter.GetProductEntity(SelectedId.ToString());
            lblProduct.Text = product == null ? "" : string.Format("{0}  价格 {1}  数量 {2}", product.GetString("name"), product.GetDecimal("price"), product.GetInt("nums"));
        }

        private void Delete()
        {
            // Does nothing without a selected id. The presenter answers in AfterDelCompleteById.
            if (SelectedId > 0) presenter.DelCompleteById(SelectedId.ToString());
        }

        #region ICheckCompleteRsltView
        public void AfterGridViewBing(IList<EntityCustom> drList, int totalPage)
        {
            this.totalPage = totalPage;
            // An empty page past the end means the page count has shrunk. For example, deleting
            // the only row on page 3 of 3 gives totalPage 2 while pageIndex is still 3, so page 2
            // is loaded instead. The check totalPage > 0 stops this from looping when there is
            // nothing left at all.
            if (drList.Count == 0 && pageIndex > totalPage && totalPage > 0)
            {
                LoadPage(totalPage);
                return;
            }
            Show(drList);
            // With no pages the label reads 0/0 instead of showing the stale page index.
            lblPage.Text = string.Format("第 {0}/{1} 页", totalPage == 0 ? 0 : pageIndex, totalPage);
        }

        public void AfterDelCompleteById(bool result)
        {
            // Reloads the same page so the deleted row disappears. AfterGridViewBing steps back a
            // page if that page is now empty.
            if (result) LoadPage(pageIndex);
        }
        #endregion
    }
}
