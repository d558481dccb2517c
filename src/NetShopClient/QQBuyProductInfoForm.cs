/*
 * Makes or changes one QQ buy product. The form loads the system categories and the shop's
 * warehouses. For an existing itemId it fills the controls from the controller's edit view. For a
 * new product it builds one stock row per warehouse with the shop's configured sale state and
 * dispatch time. The properties and stock grids are bound to fresh DataTables. ReadProperties and
 * ReadStocks copy the edited cells back before saving. Save checks the name and category, then
 * inside SaveAndClose does one of two things. For an existing product it fills the loaded view and
 * saves it, and can copy it to the group's other products. For a new product it maps each
 * sell-property line to the same stock list and inserts the result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO.QQBuy;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Makes or changes a QQ buy product: name, price, category with its properties (and the child
    /// properties a chosen value brings), shop categories, pictures (a local one is sent to the
    /// picture space), description and stock per warehouse. A new product gets one product per
    /// sell-property combination; a changed one can pass its description, pictures, categories and
    /// properties on to the other products of its group.
    /// </summary>
    public class QQBuyProductInfoForm : Form
    {
        private readonly QQBuyProductInfoController controller = new QQBuyProductInfoController();
        private readonly int shopId;
        private readonly int itemId;
        private readonly TextBox txtName = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtPrice = new TextBox { Dock = DockStyle.Fill };
        private readonly ComboBox cboSort = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly DataGridView gridProperty = new DataGridView { Dock = DockStyle.Fill, Height = 90, AllowUserToAddRows = false };
        private readonly TextBox txtChildProperty = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, Height = 50, ScrollBars = ScrollBars.Vertical };
        private readonly Label lblShopSort = new Label { AutoSize = true };
        private readonly ListBox lstPictures = new ListBox { Dock = DockStyle.Fill, Height = 50 };
        private readonly TextBox txtContent = new TextBox { Dock = DockStyle.Fill, Multiline = true, Height = 60, ScrollBars = ScrollBars.Vertical };
        private readonly DataGridView gridStock = new DataGridView { Dock = DockStyle.Fill, Height = 90, AllowUserToAddRows = false };
        private readonly TextBox txtCombinations = new TextBox { Dock = DockStyle.Fill, Multiline = true, Height = 40 };
        private readonly CheckBox chkSaveOthers = new CheckBox { Text = "同时保存到同组的其他商品（描述、图片、分类、属性）", AutoSize = true };
        /// <summary>
        /// Null for a new product. SaveChanged runs only when itemId is positive, after LoadProduct
        /// has set it.
        /// </summary>
        private QQBuyItemEntityDTO view;
        /// <summary>
        /// Row i of the stock grid belongs to stocks[i]. ReadStocks depends on that order.
        /// </summary>
        private List<StockInfoDTO> stocks = new List<StockInfoDTO>();
        /// <summary>
        /// Null means no shop categories are chosen, which ShowShopSorts shows as (无).
        /// </summary>
        private List<Entity> shopSorts;

        public QQBuyProductInfoForm(int shopId, int itemId)
        {
            this.shopId = shopId;
            this.itemId = itemId;
            Text = itemId > 0 ? "编辑QQ网购商品" : "新建QQ网购商品";
            Width = 680;
            Height = 760;
            StartPosition = FormStartPosition.CenterParent;
            TableLayoutPanel panel = U.NewPanel();
            U.AddRow(panel, "商品名称", txtName);
            U.AddRow(panel, "价格", txtPrice);
            U.AddRow(panel, "类目", cboSort);
            U.AddRow(panel, "属性", gridProperty);
            U.AddRow(panel, "子属性", txtChildProperty);
            U.AddRow(panel, "店铺分类", lblShopSort);
            U.AddRow(panel, "图片", lstPictures);
            U.AddRow(panel, "描述", txtContent);
            U.AddRow(panel, "各仓库存", gridStock);
            // A new product gets the combinations box and an existing one gets the save-to-others
            // check box, so each save path reads only the control it added.
            if (itemId <= 0) U.AddRow(panel, "销售属性组合（每行一个，如 颜色:红）", txtCombinations);
            else U.AddRow(panel, "", chkSaveOthers);
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(U.NewButton("载入类目属性", LoadSortProperties));
            buttons.Controls.Add(U.NewButton("子属性", ShowChildProperty));
            buttons.Controls.Add(U.NewButton("选择店铺分类", ChooseShopSort));
            U.AddPictureButtons(buttons, lstPictures);
            buttons.Controls.Add(U.NewButton("保存", Save));
            Controls.Add(panel);
            Controls.Add(buttons);
            Load += (s, e) => LoadProduct();
        }

        private int SortId
        {
            // Save treats 0 as no category chosen.
            get { return U.SelectedId(cboSort); }
        }

        private void LoadProduct()
        {
            // Preselecting the first category means one is chosen whenever the list is not empty.
            cboSort.Items.AddRange(U.Items(controller.GetSysSortBySysId(8), "name"));
            if (cboSort.Items.Count > 0) cboSort.SelectedIndex = 0;
            DataTable houses;
            try
            {
                // A failed warehouse read is logged and shown. The form then goes on with an empty
                // table, so it opens with no stock rows.
                houses = controller.GetQQStockInfoList(shopId);
            }
            catch (Exception ex)
            {
                controller.WriteLog(ex);
                MessageBox.Show(this, "读取店铺仓库失败：" + ex.Message, Text);
                houses = new DataTable();
            }
            if (itemId <= 0)
            {
                // The shop's configured sale state and dispatch time are given to every warehouse
                // row of a new product.
                string state = controller.GetUserConfig("NetShopQQ", shopId.ToString(), "StockState", "STOCK_STATE_SELLING");
                string dispatch = controller.GetUserConfig("NetShopQQ", shopId.ToString(), "EstimateDispatch", "2-3");
                stocks = houses.Rows.Cast<DataRow>().Select(h => new StockInfoDTO
                {
                    StockInfoId = DataConvert.ToInt(h["id"]), StockHouseId = DataConvert.ToInt(h["storeHouseId"]), Name = DataConvert.ToString(h["storeHouseName"]),
                    SaleState = state, EstimateDispatch = dispatch
                }).ToList();
                // A new product starts with an empty property table, which the load-properties
                // button fills.
                ShowProperties(new List<PropertyItemDTO>());
                ShowStocks();
                return;
            }
            view = controller.GetEditItemViewEntity(itemId);
            Entity item = view.QQItem;
            txtName.Text = item.GetString("name");
            txtPrice.Text = item.GetDecimal("price").ToString();
            // When no listed category has the stored SysSortId, the current selection (the first
            // category) is kept.
            cboSort.SelectedItem = cboSort.Items.Cast<ProductListForm.Item>().FirstOrDefault(i => i.Id == view.SysSortId) ?? cboSort.SelectedItem;
            ShowProperties(view.PropertyList);
            shopSorts = view.ShopSortList;
            ShowShopSorts();
            // A null picture array is treated as no pictures.
            foreach (string pic in view.ItemPictures ?? new string[0]) lstPictures.Items.Add(pic);
            txtContent.Text = view.ItemDetail == null ? "" : view.ItemDetail.GetString("content");
            stocks = view.StockInfoList ?? new List<StockInfoDTO>();
            ShowStocks();
            if (view.QQSellProperty != null) Text += " - " + view.QQSellProperty.SellProInfos;
        }

        private void ShowProperties(IEnumerable<PropertyItemDTO> properties)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("属性", typeof(string));
            dt.Columns.Add("编号", typeof(int));
            dt.Columns.Add("值", typeof(string));
            // A missing PropertyId is shown as 0. The 编号 column carries the id that
            // ShowChildProperty and ReadProperties read.
            foreach (PropertyItemDTO p in properties) dt.Rows.Add(p.Name, p.PropertyId ?? 0, p.Value);
            gridProperty.DataSource = dt;
        }

        /// <summary>
        /// The category's top properties, each with an empty value.
        /// </summary>
        private void LoadSortProperties()
        {
            // Only properties whose parentId is 0 are listed, each with an empty value; child
            // properties are looked up separately. This replaces the whole table and drops values
            // already entered.
            ShowProperties(controller.GetSysPropertyBySortId(8, SortId.ToString()).Rows.Cast<DataRow>()
                .Where(r => DataConvert.ToInt(r["parentId"]) == 0)
                .Select(r => new PropertyItemDTO { Name = DataConvert.ToString(r["name"]), PropertyId = DataConvert.ToInt(r["id"]), Value = "" }));
        }

        private void ShowChildProperty()
        {
            if (gridProperty.CurrentRow == null) return;
            // The id and value of the current row are sent to the controller to find the child
            // properties that this value brings.
            DataRowView row = (DataRowView)gridProperty.CurrentRow.DataBoundItem;
            string html = controller.GetChildProperty(SortId, DataConvert.ToInt(row["编号"]), DataConvert.ToString(row["值"]));
            // An empty answer shows a placeholder instead of a blank box.
            txtChildProperty.Text = html.Length == 0 ? "(没有子属性)" : html;
        }

        private void ShowShopSorts()
        {
            // The chosen categories' names are joined with commas.
            lblShopSort.Text = shopSorts == null ? "(无)" : string.Join(",", shopSorts.Select(s => s.GetString("sortName")));
        }

        private void ChooseShopSort()
        {
            using (QQBuyChooseShopSortForm f = new QQBuyChooseShopSortForm(shopId, shopSorts == null ? new List<int>() : shopSorts.Select(s => s.GetInt("id")).ToList()))
            {
                if (f.ShowDialog(this) != DialogResult.OK) return;
                // The controller turns the chosen ids into category entities, which replace
                // shopSorts. Cancelling keeps the old list.
                shopSorts = controller.OnSetSellerSort(f.SelectedIds, shopId).ToList();
                ShowShopSorts();
            }
        }

        private void ShowStocks()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("仓库", typeof(string));
            dt.Columns.Add("数量", typeof(int));
            dt.Columns.Add("价格(分)", typeof(int));
            dt.Columns.Add("商家编码", typeof(string));
            dt.Columns.Add("状态", typeof(string));
            dt.Columns.Add("发货时长", typeof(string));
            foreach (StockInfoDTO s in stocks) dt.Rows.Add(s.Name, s.Count, s.Price, s.LocalCode, s.SaleState, s.EstimateDispatch);
            gridStock.DataSource = dt;
            // The warehouse name column is read-only because rows are matched to stocks by index,
            // not by name.
            gridStock.Columns[0].ReadOnly = true;
        }

        private List<StockInfoDTO> ReadStocks()
        {
            // Committing the pending cell edit first keeps the last typed value from being lost.
            gridStock.EndEdit();
            BindingContext[gridStock.DataSource].EndCurrentEdit();
            DataTable dt = (DataTable)gridStock.DataSource;
            // stocks and the table have the same count because ShowStocks built one row per entry.
            // Price is in fen, as the column header says.
            for (int i = 0; i < stocks.Count; i++)
            {
                DataRow row = dt.Rows[i];
                stocks[i].Count = DataConvert.ToInt(row["数量"]);
                stocks[i].Price = DataConvert.ToInt(row["价格(分)"]);
                stocks[i].LocalCode = DataConvert.ToString(row["商家编码"]);
                stocks[i].SaleState = DataConvert.ToString(row["状态"]);
                stocks[i].EstimateDispatch = DataConvert.ToString(row["发货时长"]);
            }
            return stocks;
        }

        private List<PropertyItemDTO> ReadProperties()
        {
            gridProperty.EndEdit();
            BindingContext[gridProperty.DataSource].EndCurrentEdit();
            // Properties are read back from the table, so a 0 shown for a missing id comes back as
            // 0, not null.
            return ((DataTable)gridProperty.DataSource).Rows.Cast<DataRow>()
                .Select(r => new PropertyItemDTO { Name = DataConvert.ToString(r["属性"]), PropertyId = DataConvert.ToInt(r["编号"]), Value = DataConvert.ToString(r["值"]) }).ToList();
        }

        private void Save()
        {
            // Both checks run before anything is saved. For example, a name of only spaces fails
            // because it is trimmed.
            if (txtName.Text.Trim().Length == 0 || SortId == 0)
            {
                MessageBox.Show(this, "请输入商品名称并选择类目", Text);
                return;
            }
            // Both save paths run inside SaveAndClose. SaveChanged reports a failed save by
            // throwing.
            U.SaveAndClose(this, controller, () =>
            {
                if (itemId > 0) SaveChanged();
                else SaveNew();
            });
        }

        private void Fill(QQBuyItemEntityDTO dto)
        {
            // The price text is converted with DataConvert.ToDecimal.
            dto.QQItem["name"] = txtName.Text.Trim();
            dto.QQItem["price"] = DataConvert.ToDecimal(txtPrice.Text);
            dto.QQItem["sysSortId"] = SortId;
            // A product without a description entity gets a new sp_itemContent entity.
            dto.ItemDetail = dto.ItemDetail ?? new Entity("sp_itemContent");
            dto.ItemDetail["content"] = txtContent.Text;
            dto.ItemPictures = lstPictures.Items.Cast<string>().ToArray();
            dto.PropertyList = ReadProperties();
            // shopSorts can be null when no shop category has been chosen.
            dto.ShopSortList = shopSorts;
        }

        private void SaveChanged()
        {
            Fill(view);
            // The stock edits are put into view before GetQQItemTables builds the tables from it.
            view.StockInfoList = ReadStocks();
            QQItemTablesDTO tables = controller.GetQQItemTables(view);
            if (!controller.SaveChildItem(tables))
            {
                // A false result from SaveChildItem becomes an exception whose message points to
                // the error log.
                throw new InvalidOperationException("请查看错误日志");
            }
            if (chkSaveOthers.Checked)
            {
                // The same tables are saved to the ids of the group's other products.
                List<int> others = controller.GetOtherChildItemsList(itemId).Select(e => e.GetInt("id")).ToList();
                controller.SaveOtherChildItems(tables, new SaveOtherChildItemsEntityDTO { ChildItemIds = others });
            }
        }

        private void SaveNew()
        {
            QQBuyItemEntityDTO dto = new QQBuyItemEntityDTO { QQItem = new Entity("qq_item") };
            Fill(dto);
            List<StockInfoDTO> stock = ReadStocks();
            // Lines are trimmed and blank ones dropped, e.g. "颜色:红", "", " 颜色:蓝 " gives two
            // combinations.
            string[] combinations = txtCombinations.Lines.Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            // With no combination lines, one empty sell property takes the stock. Otherwise every
            // combination maps to the same stock list object, so each gets the same counts and
            // prices.
            dto.DicStockInfoList = combinations.Length == 0
                ? new Dictionary<QQBuyItemSellPropertyDTO, IList<StockInfoDTO>> { { new QQBuyItemSellPropertyDTO(), stock } }
                : combinations.ToDictionary(c => new QQBuyItemSellPropertyDTO { SellProInfos = c }, c => (IList<StockInfoDTO>)stock);
            // The new product's tables are inserted with the shop id and the chosen category.
            controller.InsertItem(controller.GetAddQQItemTables(dto), shopId, SortId);
        }
    }
}
