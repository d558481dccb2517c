/*
 * Runs product checks and shows their stored results. Each Start makes a fresh
 * CheckProductWayController that checks on a BackgroundWorker and raises MessageSend. Every report
 * is moved onto the UI thread with BeginInvoke and merged into a small per-kind summary. A report
 * of type 4 or 5 disables Stop and reloads the results from page 1. The results tab asks the
 * presenter for 20 products a page, and each call also refreshes the property, category and online
 * tables that the row build and ShowParts read. The property and ship-way tables are loaded once
 * on Load, before the first page is built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The product check: duplicates, description pictures and required fields over all products
    /// or the chosen products of a shop, with its progress and findings; then the incomplete
    /// products it stored, page by page, with their properties, ship way and online state, each
    /// marked corrected once it is fixed.
    /// </summary>
    public class ProductCheckForm : Form
    {
        private const int PageSize = 20;
        private readonly ProductCheckPresenter presenter = new ProductCheckPresenter();
        /// <summary>
        /// Replaced on every Start and null until then, which is why FormClosing checks it; the
        /// Stop button is only enabled after Start has assigned it.
        /// </summary>
        private CheckProductWayController controller;
        private readonly ComboBox cboType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 100 };
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        private readonly CheckBox chkShopOnly = new CheckBox { Text = "只检测该店铺", AutoSize = true };
        private readonly DataGridView gridProducts = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private readonly Label lblProgress = new Label { Dock = DockStyle.Top, Height = 22 };
        private readonly ListBox lstFound = new ListBox { Dock = DockStyle.Bottom, Height = 110 };
        private readonly Button btnStop = new Button { Text = "停止", AutoSize = true, Enabled = false };
        private readonly DataGridView gridResults = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
        private readonly DataGridView gridParts = new DataGridView { Dock = DockStyle.Bottom, Height = 130, ReadOnly = true, AllowUserToAddRows = false };
        private readonly Label lblPage = new Label { AutoSize = true };
        /// <summary>
        /// One summary line per kind of finding: key 1 for same names and codes, 2 for broken
        /// pictures, 3 for incomplete products. A later report of a kind overwrites its line.
        /// </summary>
        private readonly Dictionary<int, string> found = new Dictionary<int, string>();
        /// <summary>
        /// sysProperty and dtShip are filled once on Load; the other three are refilled by every
        /// ShowResults call for the page shown.
        /// </summary>
        private DataTable dtProperty, dtSysSort, dtOnline, sysProperty, dtShip;
        /// <summary>
        /// The 1-based results page. Only ShowResults changes it, and only after the requested page
        /// is accepted.
        /// </summary>
        private int pageIndex = 1;
        /// <summary>
        /// The scope of the last Start (0 all, 1 chosen), read by the final recount of incomplete
        /// products.
        /// </summary>
        private int runCheckType;

        public ProductCheckForm()
        {
            Text = "商品体检";
            Width = 1000;
            Height = 620;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(new Label { Text = "检测", AutoSize = true });
            top.Controls.Add(cboType);
            top.Controls.Add(new Label { Text = "店铺", AutoSize = true });
            top.Controls.Add(cboShop);
            top.Controls.Add(chkShopOnly);
            top.Controls.Add(U.NewButton("检测全部商品", () => Start(0)));
            top.Controls.Add(U.NewButton("检测所选商品", () => Start(1)));
            top.Controls.Add(btnStop);
            btnStop.Click += (s, e) => controller.Stop(true);
            TabPage check = new TabPage("检测");
            check.Controls.Add(gridProducts);
            check.Controls.Add(lblProgress);
            check.Controls.Add(lstFound);

            FlowLayoutPanel pager = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            pager.Controls.Add(U.NewButton("上一页", () => ShowResults(pageIndex - 1)));
            pager.Controls.Add(lblPage);
            pager.Controls.Add(U.NewButton("下一页", () => ShowResults(pageIndex + 1)));
            pager.Controls.Add(U.NewButton("标记为已修正", MarkCorrected));
            TabPage results = new TabPage("不完整商品");
            results.Controls.Add(gridResults);
            results.Controls.Add(gridParts);
            results.Controls.Add(pager);
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(check);
            tabs.TabPages.Add(results);
            Controls.Add(tabs);
            Controls.Add(top);
            // The products listed here for the chosen shop are the rows Start(1) reads its
            // selection from.
            cboShop.SelectedIndexChanged += (s, e) => ShowShopProducts();
            gridResults.SelectionChanged += (s, e) => ShowParts();
            FormClosing += (s, e) => { if (controller != null) controller.Stop(); };
            Load += (s, e) =>
            {
                U.Bind(cboType, presenter.GetInitData("ProductCheckType"), "name", "value");
                U.Bind(cboShop, presenter.GetShopData(), "name", "id");
                // Both tables must be filled before ShowResults(1) builds rows, because ship names
                // and property names are looked up in them.
                presenter.GetSysProperty(ref sysProperty, ref dtShip);
                ShowResults(1);
            };
        }

        /// <summary>
        /// The id of the shop chosen in cboShop, from the id column bound on Load.
        /// </summary>
        private int ShopId
        {
            get { return DataConvert.ToInt(cboShop.SelectedValue); }
        }

        /// <summary>
        /// The products of the chosen shop, to choose the ones to check.
        /// </summary>
        private void ShowShopProducts()
        {
            IList<Entity> products = new List<Entity>();
            IList<Entity> online = new List<Entity>();
            // Asks for page 1 with a page size of 1000, so at most the first 1000 products of the
            // shop are listed.
            presenter.NewGetProductData(1, 1000, new List<NetShopClientDTO.ProductFiterDTO> { new NetShopClientDTO.ProductFiterDTO { ShopId = ShopId } }, ref products, ref online);
            DataTable dt = new DataTable();
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("商品", typeof(string));
            dt.Columns.Add("编码", typeof(string));
            foreach (Entity p in products)
            {
                dt.Rows.Add(p.GetInt("id"), p.GetString("name"), p.GetString("code"));
            }
            gridProducts.DataSource = dt;
        }

        /// <summary>
        /// Runs the chosen check over all products (checkType 0; those of the shop when so chosen)
        /// or the products chosen in the grid (1), after clearing the results of the last such
        /// check.
        /// </summary>
        private void Start(int checkType)
        {
            int type = DataConvert.ToInt(cboType.SelectedValue);
            IList<CheckFiterDTO> chosen = new List<CheckFiterDTO>();
            if (checkType == 1)
            {
                // Reads the id cell of every selected row. With nothing selected, Start returns
                // before anything is cleared, so the previous run's results and summary stay.
                List<int> ids = gridProducts.SelectedRows.Cast<DataGridViewRow>().Select(r => DataConvert.ToInt(r.Cells["id"].Value)).ToList();
                if (ids.Count == 0)
                {
                    MessageBox.Show(this, "请先选择要检测的商品");
                    return;
                }
                chosen.Add(new CheckFiterDTO { ShopId = ShopId, ListIds = ids });
            }
            // Recorded before the run so the completion recount in ShowMessage uses this run's
            // scope.
            runCheckType = checkType;
            controller = new CheckProductWayController();
            // Deletes the stored results of this check type and scope before the new run writes
            // its own.
            controller.DelProductCheckData(type, checkType);
            List<ProductFiterDTO> fiter = new List<ProductFiterDTO>();
            // The shop filter is added only when the box is ticked; otherwise the filter list
            // passed on is empty.
            if (chkShopOnly.Checked)
            {
                fiter.Add(new ProductFiterDTO { ShopId = ShopId });
            }
            controller.SetProductFiter(fiter);
            // Reports arrive on the worker's thread. BeginInvoke queues ShowMessage on the UI
            // thread without making the worker wait.
            controller.MessageSend += (s, e) => BeginInvoke((Action)(() => ShowMessage(e.productCheckDTO)));
            found.Clear();
            lstFound.Items.Clear();
            btnStop.Enabled = true;
            controller.MyProductCheck(new BackgroundWorker(), type, checkType, chosen);
        }

        private void ShowMessage(ProductCheckDTO dto)
        {
            // Example: Message "检测中", ProductIndex 3, ProductCount 50, ProductMessage "A" give
            // "检测中  3/50 A". With ProductCount 0 only the message shows.
            lblProgress.Text = dto.Message + (dto.ProductCount > 0 ? string.Format("  {0}/{1} {2}", dto.ProductIndex, dto.ProductCount, dto.ProductMessage) : "");
            // Order matters. IsUnableType 1 with Type 6 goes to key 1 first, so the third branch
            // only takes IsUnableType 1 for other types of 4 and above (4, 5, 7…). IsUnableType 3
            // always goes to key 3. Any other report changes no summary line.
            if (dto.IsUnableType == 1 && dto.Type == 6)
            {
                found[1] = string.Format("同名商品: {0} 组, 相同商家编码: {1} 组", dto.IsUnableNum, dto.sameCodeNum);
            }
            else if (dto.IsUnableType == 2)
            {
                found[2] = "失效图片: " + dto.IsUnableNum + " 张";
            }
            else if (dto.IsUnableType == 3 || (dto.IsUnableType == 1 && dto.Type >= 4))
            {
                found[3] = "不完整商品: " + dto.IsUnableNum + " 个";
            }
            // The list is rebuilt in key order, so lines keep the same order whatever order the
            // reports come in.
            lstFound.Items.Clear();
            foreach (string line in found.OrderBy(f => f.Key).Select(f => f.Value))
            {
                lstFound.Items.Add(line);
            }
            // A type 4 or 5 report ends the run's display: final message, Stop disabled, results
            // reloaded.
            if (dto.Type == 4 || dto.Type == 5)
            {
                // Key 3 sorts last, so the last item is its line, and it is replaced by the stored
                // count for this run's scope.
                if (found.ContainsKey(3))
                {
                    // the progress counts the products before the last one; the stored results of this kind of check are all of them
                    lstFound.Items[lstFound.Items.Count - 1] = "不完整商品: " + new CompleteController().GetCheckCompleteInfo("", "", runCheckType).Count + " 个";
                }
                lblProgress.Text = dto.Message;
                // Example: ProductCount 120 appends "，共检测 120 个商品" to the final message.
                lstFound.Items.Add(dto.Message + (dto.ProductCount > 0 ? "，共检测 " + dto.ProductCount + " 个商品" : ""));
                btnStop.Enabled = false;
                ShowResults(1);
            }
        }

        #region stored results
        private void ShowResults(int page)
        {
            // Page 0, from 上一页 on the first page, is ignored.
            if (page < 1) return;
            DataTable dtProduct = null;
            // Besides the products, this call refills dtProperty, dtSysSort and dtOnline for the
            // requested page.
            presenter.GetProductData(page, PageSize, ref dtProduct, ref dtProperty, ref dtSysSort, ref dtOnline);
            // An empty page past the first is refused, so 下一页 on the last page keeps the current
            // page. Page 1 is shown even when empty.
            if (dtProduct.Rows.Count == 0 && page > 1) return;
            pageIndex = page;
            lblPage.Text = "第 " + page + " 页";
            DataTable dt = new DataTable();
            foreach (string col in new[] { "id", "shopId", "商品", "店铺", "缺少", "运费", "价格", "数量", "类目", "上传" })
            {
                dt.Columns.Add(col);
            }
            foreach (DataRow r in dtProduct.Rows)
            {
                // The ship-way code is matched by value in dtShip, with single quotes doubled for
                // the filter expression. An unmatched code is shown as it is.
                DataRow[] ship = dtShip.Select("value='" + Convert.ToString(r["shipWay"]).Replace("'", "''") + "'");
                DataRow[] sort = dtSysSort.Select("productId=" + r["id"]);
                DataRow[] online = dtOnline.Select("productId=" + r["id"]);
                // Upload state: no online row gives 本地, isUpload 1 gives 已上传, any other value
                // gives 待上传.
                dt.Rows.Add(r["id"], r["shopId"], r["name"], r["shopName"], r["invalidReason"], ship.Length > 0 ? ship[0]["name"] : r["shipWay"], r["price"], r["nums"],
                    sort.Length > 0 ? sort[0]["sysSortId"] : "", online.Length == 0 ? "本地" : DataConvert.ToInt(online[0]["isUpload"]) == 1 ? "已上传" : "待上传");
            }
            gridResults.DataSource = dt;
        }

        /// <summary>
        /// The properties of the chosen product, by the platforms' names.
        /// </summary>
        private void ShowParts()
        {
            // Nothing happens without a current row or before the first page has filled
            // dtProperty.
            if (gridResults.CurrentRow == null || dtProperty == null) return;
            DataTable dt = new DataTable();
            dt.Columns.Add("属性");
            dt.Columns.Add("值");
            // The product's properties are matched by itemId in the current page's property table.
            foreach (DataRow p in dtProperty.Select("itemId=" + DataConvert.ToInt(gridResults.CurrentRow.Cells["id"].Value)))
            {
                // A property's name comes from the system property table when its propertyId is
                // found there; otherwise the row's own name is used.
                DataRow[] name = sysProperty.Select("id=" + DataConvert.ToInt(p["propertyId"]));
                dt.Rows.Add(name.Length > 0 ? name[0]["name"] : p["name"], p["value"]);
            }
            gridParts.DataSource = dt;
        }

        private void MarkCorrected()
        {
            if (gridResults.CurrentRow == null) return;
            DataGridViewRow row = gridResults.CurrentRow;
            // Stores the product as valid with an empty reason, using the id, name and shop of the
            // current row.
            presenter.SaveAnyProductComplete(new NetShopClientDTO.ProductCheckCompleteDTO
            {
                ProductId = DataConvert.ToInt(row.Cells["id"].Value),
                ProductName = Convert.ToString(row.Cells["商品"].Value),
                ShopId = DataConvert.ToInt(row.Cells["shopId"].Value),
                Valid = 1,
                InvalidReason = ""
            });
            // Reloads the same page after saving.
            ShowResults(pageIndex);
        }
        #endregion
    }
}
