/*
 * Lets the user pick a shop and, if wanted, one of its categories, and hands both ids back through
 * ShopId and SortId when the dialog ends with OK. On load a single controller call fills a shop
 * table and a category table. The left grid shows only the shop id and name. Each change of the
 * current shop row filters the category table by that shop into the right grid. Confirming needs a
 * shop row but not a category row.
 */
using System.Data;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;

namespace NetShop.Client.View
{
    /// <summary>
    /// Chooses a shop and one of its categories for the product list.
    /// </summary>
    public class ProductFiterForm : Form
    {
        private readonly DataGridView gridShop = new DataGridView { Dock = DockStyle.Left, Width = 260, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
        private readonly DataGridView gridSort = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
        /// <summary>
        /// Stays null until Load runs, so ShowSorts does nothing for selection changes that come
        /// before the tables exist.
        /// </summary>
        private DataTable dtSort;

        public ProductFiterForm()
        {
            Text = "商品筛选";
            Width = 600;
            Height = 400;
            StartPosition = FormStartPosition.CenterParent;
            Button btnOk = new Button { Text = "确定", AutoSize = true };
            btnOk.Click += (s, e) => Choose();
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(btnOk);
            // The Fill grid is added first so it gets only the space left over after the
            // later-added left grid and bottom button row have docked.
            Controls.Add(gridSort);
            Controls.Add(gridShop);
            Controls.Add(buttons);
            gridShop.SelectionChanged += (s, e) => ShowSorts();
            Load += (s, e) =>
            {
                DataTable dtShop = new DataTable();
                dtSort = new DataTable();
                new ProductFiterController().getShopSort(ref dtSort, ref dtShop);
                gridShop.DataSource = dtShop.DefaultView.ToTable(false, "id", "name");
                // Fills the category grid for the current shop row once both tables are in place,
                // whether or not a selection change has already fired.
                ShowSorts();
            };
        }

        /// <summary>
        /// The chosen shop; 0 when none.
        /// </summary>
        public int ShopId { get; private set; }

        /// <summary>
        /// The chosen category of the shop; 0 for all.
        /// </summary>
        public int SortId { get; private set; }

        private void ShowSorts()
        {
            if (dtSort == null || gridShop.CurrentRow == null) return;
            // Builds a filter such as "shopId=7" from the current shop id. ToTable with distinct
            // false keeps every matching row but only the id and sortName columns.
            DataView view = new DataView(dtSort) { RowFilter = "shopId=" + DataConvert.ToInt(gridShop.CurrentRow.Cells["id"].Value) };
            gridSort.DataSource = view.ToTable(false, "id", "sortName");
        }

        private void Choose()
        {
            // With no shop row the dialog stays open and the ids keep their old values.
            if (gridShop.CurrentRow == null) return;
            ShopId = DataConvert.ToInt(gridShop.CurrentRow.Cells["id"].Value);
            // An empty category grid gives 0, which stands for all categories.
            SortId = gridSort.CurrentRow == null ? 0 : DataConvert.ToInt(gridSort.CurrentRow.Cells["id"].Value);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
