/*
 * Shows the results of the picture checks in three linked grids: shops with their counts,
 * products, and the pictures of the chosen product. The shop grid and shop combo come from the two
 * presenters when the form loads. Products come either from the result presenter (all products,
 * paged), from the info presenter (by shop and name, paged), or straight from the controller for a
 * double-clicked shop (unpaged). The flag byShopAndName picks the paged source, and pageIndex and
 * pageCount are shared by ShowPage and ShowProducts. Selecting a product asks the info presenter
 * for its pictures. A successful delete removes the row locally and refreshes the shop counts.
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
    /// The products whose description pictures the checks found broken: per shop with their
    /// numbers, page by page (all, or by shop and name), and per picture for the chosen product,
    /// whose results can be deleted.
    /// </summary>
    public class CheckPicRsltForm : Form, ICheckPicRsltView, ICheckPicInfoRsltView
    {
        /// <summary>
        /// Rows requested per page from either paged source.
        /// </summary>
        private const int PageSize = 20;
        /// <summary>
        /// Captions for picture states 1 to 4. Index 0 is empty and is never shown because
        /// AfterGetProductInfo requires state &gt; 0.
        /// </summary>
        private static readonly string[] StateNames = { "", "正常", "无法访问", "地址无引号", "无图片地址" };
        private readonly ImageInfoController controller = new ImageInfoController();
        private readonly CheckPicRsltPresenter rsltPresenter;
        private readonly CheckPicInfoRsltPresenter infoPresenter;
        private readonly DataGridView gridShops = new DataGridView { Dock = DockStyle.Left, Width = 330, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
        private readonly DataGridView gridProducts = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
        private readonly DataGridView gridPictures = new DataGridView { Dock = DockStyle.Bottom, Height = 140, ReadOnly = true, AllowUserToAddRows = false };
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        private readonly TextBox txtName = new TextBox { Width = 120 };
        private readonly Label lblPage = new Label { AutoSize = true };
        private readonly Label lblProduct = new Label { AutoSize = true };
        /// <summary>
        /// Chooses which presenter ShowPage asks. It is set by the two query buttons and then kept
        /// for next and previous.
        /// </summary>
        private bool byShopAndName;
        private int pageIndex = 1;
        /// <summary>
        /// Page count from the last ShowProducts. ShowShop resets it to 0 so paging stops while an
        /// unpaged shop list is shown.
        /// </summary>
        private int pageCount;

        public CheckPicRsltForm()
        {
            rsltPresenter = new CheckPicRsltPresenter(this);
            infoPresenter = new CheckPicInfoRsltPresenter(this);
            Text = "图片检测结果";
            Width = 1000;
            Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(new Label { Text = "店铺", AutoSize = true });
            top.Controls.Add(cboShop);
            top.Controls.Add(new Label { Text = "商品名称", AutoSize = true });
            top.Controls.Add(txtName);
            top.Controls.Add(U.NewButton("查询", () => { byShopAndName = true; ShowPage(1); }));
            top.Controls.Add(U.NewButton("全部", () => { byShopAndName = false; ShowPage(1); }));
            top.Controls.Add(U.NewButton("上一页", () => ShowPage(pageIndex - 1)));
            top.Controls.Add(lblPage);
            top.Controls.Add(U.NewButton("下一页", () => ShowPage(pageIndex + 1)));
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.Add(U.NewButton("删除检测结果", Delete));
            bottom.Controls.Add(lblProduct);
            Controls.Add(gridProducts);
            Controls.Add(gridPictures);
            Controls.Add(gridShops);
            Controls.Add(bottom);
            Controls.Add(top);
            // A double-click lists all of that shop's products at once, outside the paging.
            gridShops.CellDoubleClick += (s, e) => ShowShop();
            gridProducts.SelectionChanged += (s, e) =>
            {
                // The literal 2 and the row index are passed through to the presenter, which hands
                // the index back in its callbacks.
                if (gridProducts.CurrentRow != null) infoPresenter.GetProductInfo(Convert.ToString(gridProducts.CurrentRow.Cells["id"].Value), 2, gridProducts.CurrentRow.Index);
            };
            Load += (s, e) =>
            {
                // Binds the shop combo, the shop grid, and then page 1 of all products, since
                // byShopAndName starts false.
                infoPresenter.GetShop();
                rsltPresenter.GetPicOfShop();
                ShowPage(1);
            };
        }

        private void ShowPage(int page)
        {
            // Page 1 is always allowed, even while pageCount is still 0, so the first load and a
            // new query can start. Later pages must not exceed pageCount. With pageCount 3, page 4
            // is refused.
            if (page < 1 || (page > 1 && page > pageCount)) return;
            pageIndex = page;
            if (byShopAndName)
            {
                infoPresenter.GetCheckPicInfo(page, PageSize, Convert.ToString(cboShop.SelectedValue), txtName.Text.Trim());
            }
            else
            {
                rsltPresenter.GetDacilitatorData(page, PageSize);
            }
        }

        /// <summary>
        /// All the products of the shop double-clicked in the shop list.
        /// </summary>
        private void ShowShop()
        {
            if (gridShops.CurrentRow == null) return;
            DataTable dt = new DataTable();
            // The controller fills the table passed by ref.
            controller.GetCheckPicInfo(Convert.ToString(gridShops.CurrentRow.Cells["id"].Value), ref dt);
            ShowProducts(dt, dt.Rows.Count);
            // Replaces the page text ShowProducts just wrote with the shop name and its product
            // count.
            lblPage.Text = gridShops.CurrentRow.Cells["店铺"].Value + ": " + dt.Rows.Count;
            // Set after ShowProducts, which computed a count. With 0, a next-page click asks for
            // page 2 and is refused.
            pageCount = 0;
        }

        private void ShowProducts(DataTable dt, int count)
        {
            DataTable shown = new DataTable();
            foreach (string col in new[] { "id", "商品", "店铺", "图片数", "失效图片" })
            {
                shown.Columns.Add(col);
            }
            foreach (DataRow r in dt.Rows)
            {
                // Copies the source columns into a table with display headers. The id column keeps
                // its name because the selection and delete code read Cells["id"].
                shown.Rows.Add(r["id"], r["name"], r["shopName"], r["picCount"], r["unableCount"]);
            }
            gridProducts.DataSource = shown;
            // Rounds up. For example, 45 products give (45 + 19) / 20 = 3 pages.
            pageCount = (count + PageSize - 1) / PageSize;
            // An empty result shows page 0/0.
            lblPage.Text = string.Format("第 {0}/{1} 页, 共 {2} 个商品", count == 0 ? 0 : pageIndex, pageCount, count);
            // Without products, the picture grid and product label would still describe a product
            // from the earlier list.
            if (shown.Rows.Count == 0)
            {
                gridPictures.DataSource = null;
                lblProduct.Text = "";
            }
        }

        private void Delete()
        {
            if (gridProducts.CurrentRow == null) return;
            infoPresenter.DelDetail(Convert.ToString(gridProducts.CurrentRow.Cells["id"].Value), gridProducts.CurrentRow.Index);
        }

        #region ICheckPicRsltView, ICheckPicInfoRsltView
        public void GridViewShopBind(DataTable dtShop, DataTable dtPic)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("id");
            dt.Columns.Add("店铺");
            dt.Columns.Add("商品数");
            foreach (DataRow shop in dtShop.Rows)
            {
                // Finds the counts row for this shop. A shop with no row gets 0.
                DataRow[] count = dtPic.Select("shopId=" + DataConvert.ToInt(shop["id"]));
                dt.Rows.Add(shop["id"], shop["name"], count.Length > 0 ? count[0]["unableCount"] : 0);
            }
            gridShops.DataSource = dt;
        }

        public void GridViewDacilitatorBind(DataTable dt, int count)
        {
            ShowProducts(dt, count);
        }

        public void BindShop(DataTable dt)
        {
            U.BindAll(cboShop, dt, "name", "全部店铺");
        }

        public void GridViewBind(int count, DataTable dt)
        {
            ShowProducts(dt, count);
        }

        public void AfterGetProductInfo(IList<Entity> enlist)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("第几张");
            dt.Columns.Add("状态");
            foreach (Entity pic in enlist)
            {
                int state = pic.GetInt("pictureState");
                // Unknown state numbers are shown as the number itself.
                dt.Rows.Add(pic.GetInt("picIndex"), state > 0 && state < StateNames.Length ? StateNames[state] : state.ToString());
            }
            gridPictures.DataSource = dt;
        }

        public void AfterGetProductInfo(Entity ent, IList<Entity> enlist, string prd_id, int index)
        {
            // A product id with no product entity is reported as no longer existing, and its
            // picture results are still shown.
            lblProduct.Text = ent == null ? "商品已不存在: " + prd_id : ent.GetString("name") + "  编码 " + ent.GetString("code");
            AfterGetProductInfo(enlist);
        }

        public void AfterDelDetail(bool result, int index)
        {
            // The index comes from when the delete was asked. An index past the current rows is
            // ignored, because the list may have changed in between.
            if (!result || index >= gridProducts.Rows.Count) return;
            gridPictures.DataSource = null;
            lblProduct.Text = "";
            ((DataTable)gridProducts.DataSource).Rows.RemoveAt(index);
            // The shop counts change with the delete, so the shop grid is reloaded.
            rsltPresenter.GetPicOfShop();
        }
        #endregion
    }
}
