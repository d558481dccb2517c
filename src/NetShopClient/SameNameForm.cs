/*
 * Pages through groups of duplicate products and acts on them. ShowPage clamps the page number and
 * asks CheckSameNameRsltPresenter for that page. AfterGridViewBing then fills the group grid and
 * requests the current group, whose products and picture history arrive in
 * AfterSameNameGridViewBing. Deletions go straight to SameNameController and then reload the
 * current page. Choosing the product to keep and merging go through the presenter; AfterMergeData
 * stores the latest product in lastProduct, which ChooseKept and Merge read. Every button is made
 * by NewButton, which turns an exception into a message box.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShopClientIView;
using NetShopClientPresenter;

namespace NetShop.Client.View
{
    /// <summary>
    /// The groups of products with the same name or seller code that the product check found,
    /// page by page: keep one product of a group and delete the rest, delete chosen products, or
    /// merge a duplicate into the product chosen to keep.
    /// </summary>
    public class SameNameForm : Form, ICheckSameNameRsltView
    {
        /// <summary>
        /// Number of groups per page; it is also the divisor for pageCount.
        /// </summary>
        private const int PageSize = 20;
        private readonly SameNameController controller = new SameNameController();
        private readonly CheckSameNameRsltPresenter presenter;
        private readonly TextBox txtName = new TextBox { Width = 140 };
        private readonly Label lblPage = new Label { AutoSize = true };
        private readonly Label lblInfo = new Label { AutoSize = true };
        private readonly CheckBox chkOnline = new CheckBox { Text = "同时删除网上商品", AutoSize = true };
        private readonly DataGridView gridGroups = NewGrid(DockStyle.Top);
        private readonly DataGridView gridProducts = NewGrid(DockStyle.Fill);
        private readonly DataGridView gridPictures = NewGrid(DockStyle.Bottom);
        /// <summary>
        /// Counts from 1. pageCount stays 0 until the first result arrives, and ShowPage then skips
        /// the upper clamp.
        /// </summary>
        private int pageIndex = 1;
        private int pageCount;
        /// <summary>
        /// Written by AfterMergeData and read straight after the presenter calls in ChooseKept and
        /// Merge.
        /// </summary>
        private Entity lastProduct;
        /// <summary>
        /// The product chosen to keep. Merge refuses to run while this is null.
        /// </summary>
        private Entity kept;

        public SameNameForm()
        {
            presenter = new CheckSameNameRsltPresenter(this);
            Text = "同名商品";
            Width = 1000;
            Height = 680;
            StartPosition = FormStartPosition.CenterParent;
            gridGroups.Height = 220;
            gridPictures.Height = 120;

            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(new Label { Text = "名称或编码", AutoSize = true });
            top.Controls.Add(txtName);
            top.Controls.Add(NewButton("查询", () => ShowPage(1)));
            top.Controls.Add(NewButton("上一页", () => ShowPage(pageIndex - 1)));
            top.Controls.Add(lblPage);
            top.Controls.Add(NewButton("下一页", () => ShowPage(pageIndex + 1)));
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.Add(NewButton("保留一个，删除其余", DeleteAllButOne));
            bottom.Controls.Add(NewButton("删除所选商品", DeleteSelected));
            bottom.Controls.Add(chkOnline);
            bottom.Controls.Add(NewButton("设为保留商品", ChooseKept));
            bottom.Controls.Add(NewButton("合并到保留商品", Merge));
            bottom.Controls.Add(lblInfo);

            Controls.Add(gridProducts);
            Controls.Add(gridPictures);
            Controls.Add(gridGroups);
            Controls.Add(bottom);
            Controls.Add(top);
            gridGroups.SelectionChanged += (s, e) => ShowGroup();
            // Asks the presenter about the first selected product; AfterGetProductInfo writes its
            // name, code and price into lblInfo.
            gridProducts.CellDoubleClick += (s, e) => { if (SelectedProductIds().Count > 0) presenter.GetProductInfo(SelectedProductIds()[0].ToString()); };
            Load += (s, e) => ShowPage(1);
        }

        private static DataGridView NewGrid(DockStyle dock)
        {
            return new DataGridView { Dock = dock, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        }

        private Button NewButton(string text, Action click)
        {
            Button b = new Button { Text = text, AutoSize = true };
            b.Click += (s, e) =>
            {
                try
                {
                    click();
                }
                catch (Exception ex)
                {
                    // A failing action shows the button's text plus the error message, titled with
                    // the form's caption, so the exception doesn't leave the click handler.
                    MessageBox.Show(this, text + "失败：" + ex.Message, Text);
                }
            };
            return b;
        }

        private void ShowPage(int index)
        {
            // Clamps the page to 1..pageCount. With pageCount 3, 5 becomes 3 and 0 becomes 1.
            // While pageCount is 0, only the lower bound applies.
            pageIndex = Math.Max(1, pageCount > 0 ? Math.Min(index, pageCount) : index);
            presenter.GetCheckSameNameInfo(pageIndex, PageSize, txtName.Text.Trim());
        }

        private string GroupId
        {
            // Null when no group row is current. ShowGroup and DeleteAllButOne treat null as
            // nothing to do.
            get { return gridGroups.CurrentRow == null ? null : DataConvert.ToString(gridGroups.CurrentRow.Cells["id"].Value); }
        }

        private void ShowGroup()
        {
            // With no current group, both detail grids are cleared rather than left showing the
            // previous group.
            if (GroupId == null)
            {
                gridProducts.DataSource = null;
                gridPictures.DataSource = null;
                return;
            }
            presenter.GetCheckSameNameInfoByID(GroupId);
        }

        private List<int> SelectedProductIds()
        {
            // Reads the productId cell of each selected row, in the order of the grid's
            // SelectedRows.
            return gridProducts.SelectedRows.Cast<DataGridViewRow>().Select(r => DataConvert.ToInt(r.Cells["productId"].Value)).ToList();
        }

        public void AfterGridViewBing(DataTable data, int total)
        {
            // Ceiling division. 41 groups at 20 per page gives (41+19)/20 = 3 pages, and 0 groups
            // gives 0 pages.
            pageCount = (total + PageSize - 1) / PageSize;
            lblPage.Text = "第" + pageIndex + "/" + pageCount + "页 共" + total + "组";
            gridGroups.DataSource = data;
            // Loads the details of whichever group row is current after the rebinding.
            ShowGroup();
        }

        public void AfterSameNameGridViewBing(DataTable products, DataTable historyImg)
        {
            gridProducts.DataSource = products;
            gridPictures.DataSource = historyImg;
        }

        public void AfterMergeData(Entity product)
        {
            lastProduct = product;
        }

        public void AfterGetProductInfo(Entity product, string prdId)
        {
            // A null product is reported as not found, naming the id that was asked for.
            lblInfo.Text = product == null ? "商品" + prdId + "不存在" : product.GetString("name") + " " + product.GetString("code") + " ￥" + product.GetString("price");
        }

        /// <summary>
        /// Keeps one product of the group by the state order of the controller and deletes the rest.
        /// </summary>
        private void DeleteAllButOne()
        {
            if (GroupId == null) return;
            // Passes 1 when the checkbox also asks to delete the online products, otherwise 0.
            controller.DeleteAllSameNameOrSameCodeProduct(GroupId, chkOnline.Checked ? 1 : 0);
            // Reloads the current page so the removed products disappear.
            ShowPage(pageIndex);
        }

        private void DeleteSelected()
        {
            // Deletes the selected products one at a time with the same online flag. An exception
            // stops the loop; NewButton then reports it, and the page is not reloaded.
            foreach (int id in SelectedProductIds())
            {
                controller.DeleteProduct(id, chkOnline.Checked ? 1 : 0);
            }
            ShowPage(pageIndex);
        }

        private void ChooseKept()
        {
            List<int> ids = SelectedProductIds();
            if (ids.Count == 0) return;
            // Only the first selected product is used.
            presenter.SetSameNameProduct(ids[0].ToString());
            // kept takes whatever AfterMergeData last stored. It stays null if no product has been
            // reported yet.
            kept = lastProduct;
            lblInfo.Text = kept == null ? "" : "保留：" + kept.GetString("name") + "(" + kept.GetInt("id") + ")";
            ShowGroup();
        }

        /// <summary>
        /// Merges each selected product into the product chosen to keep.
        /// </summary>
        private void Merge()
        {
            if (kept == null)
            {
                MessageBox.Show(this, "请先选择保留的商品", Text);
                return;
            }
            // The kept product itself is skipped, so selecting it together with duplicates merges
            // only the others.
            foreach (int id in SelectedProductIds().Where(i => i != kept.GetInt("id")))
            {
                // Each merge starts from a fresh entity of the kept product plus the current kept.
                // Afterwards kept becomes lastProduct, so the next duplicate merges into the
                // result of the previous merge.
                presenter.MergeData(presenter.GetProductEntity(kept.GetInt("id").ToString()), kept, id.ToString());
                kept = lastProduct;
            }
            ShowPage(pageIndex);
        }
    }
}
