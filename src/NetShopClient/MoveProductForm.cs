/*
 * Moves or copies a chosen set of a source shop's products into a target shop, one step at a time.
 * The user picks two different shops and loads the products, then ticks rows. Next they map the
 * rows' categories to the target platform and fetch sell properties and theme counts. Then they
 * start the move, which runs on its own controller while a timer polls its progress. MapSorts
 * builds a map from product to target category, and SellProperties, ShowThemes and Move all read
 * it. If a product was never mapped, those steps use category 0 for it or send no entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Moves or copies the chosen products of a shop into another shop, also of another platform:
    /// their categories on the target platform, their sell properties and the target's Amazon
    /// variation themes, and the target shop's category the copies go into.
    /// </summary>
    public class MoveProductForm : Form
    {
        /// <summary>
        /// Serves every lookup, the category mapping run and the sell-property run; it lives as
        /// long as the form.
        /// </summary>
        private readonly MoveProductController lookups = new MoveProductController();
        /// <summary>
        /// Each start creates a new one, so the timer and the stop button always act on the latest
        /// move. It stays null until the first start, which is why the stop button checks it.
        /// </summary>
        private MoveProductController mover;
        private readonly ComboBox cboSource = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        private readonly ComboBox cboTarget = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        private readonly ComboBox cboShopSort = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly CheckBox chkCopy = new CheckBox { Text = "复制", AutoSize = true, Checked = true };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };
        private readonly Label lblState = new Label { Dock = DockStyle.Bottom, Height = 24 };
        /// <summary>
        /// Polls the running move every 300 ms through WatchMove. Move starts it, and it is stopped
        /// once the move reports that it has stopped.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 300 };
        private DataTable products = new DataTable();
        /// <summary>
        /// Maps source product id to target-platform category id. MapSorts fills it,
        /// SellProperties, ShowThemes and Move read it, and each product load empties it.
        /// </summary>
        private Dictionary<int, int> toSysSortIds = new Dictionary<int, int>();

        public MoveProductForm()
        {
            Text = "商品搬家";
            Width = 1000;
            Height = 560;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(new Label { Text = "从", AutoSize = true });
            top.Controls.Add(cboSource);
            top.Controls.Add(new Label { Text = "到", AutoSize = true });
            top.Controls.Add(cboTarget);
            top.Controls.Add(new Label { Text = "店铺分类", AutoSize = true });
            top.Controls.Add(cboShopSort);
            top.Controls.Add(chkCopy);
            top.Controls.Add(U.NewButton("读取商品", LoadProducts));
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.Add(U.NewButton("转换类目", MapSorts));
            bottom.Controls.Add(U.NewButton("销售属性", SellProperties));
            bottom.Controls.Add(U.NewButton("亚马逊主题", ShowThemes));
            bottom.Controls.Add(U.NewButton("开始", Move));
            bottom.Controls.Add(U.NewButton("停止", () => { if (mover != null) mover.StopMoveProduct(); }));
            Controls.Add(grid);
            Controls.Add(lblState);
            Controls.Add(bottom);
            Controls.Add(top);
            timer.Tick += (s, e) => WatchMove();
            // Each change of target shop reloads its shop categories, so the category list always
            // belongs to the current target.
            cboTarget.SelectedIndexChanged += (s, e) => LoadShopSorts();
            // Both shop lists are filled from the same shop list when the form loads.
            Load += (s, e) => U.AddShops(lookups.GetShopList(), cboSource, cboTarget);
        }

        private int SourceId
        {
            get { return U.SelectedId(cboSource); }
        }

        private int TargetId
        {
            get { return U.SelectedId(cboTarget); }
        }

        /// <summary>
        /// Returns the platform id of the shop chosen in the given list, read from the sysId field
        /// of its shop entity.
        /// </summary>
        private int SysId(ComboBox cbo)
        {
            return lookups.GetShopEntityByShopId(U.SelectedId(cbo)).GetInt("sysId");
        }

        private void LoadShopSorts()
        {
            cboShopSort.Items.Clear();
            // Id 0 stands for no shop category and is the default choice; Move sends it as "0".
            cboShopSort.Items.Add(new ProductListForm.Item(0, "不分类"));
            cboShopSort.Items.AddRange(U.Items(lookups.GetShopCatagoryByShop(lookups.GetShopEntityByShopId(TargetId)), "sortName"));
            cboShopSort.SelectedIndex = 0;
        }

        /// <summary>
        /// The source shop's products, those the target shop has already marked.
        /// </summary>
        private void LoadProducts()
        {
            // Nothing loads until both shops are chosen with non-zero ids and they differ, since a
            // shop is never moved into itself.
            if (SourceId == 0 || TargetId == 0 || SourceId == TargetId) return;
            products = lookups.GetSourceProduct(lookups.GetShopEntityByShopId(SourceId));
            // The tick column is placed at ordinal 0 so it is the grid's first column. The later
            // steps fill the four text columns after it.
            products.Columns.Add("选择", typeof(bool)).SetOrdinal(0);
            products.Columns.Add("目标类目");
            products.Columns.Add("销售属性");
            products.Columns.Add("主题数");
            products.Columns.Add("目标店铺已有");
            // Holds the ids of source products the target shop already has, in a set so each row
            // is checked without a scan.
            HashSet<int> has = new HashSet<int>(lookups.FindItemIdIfTargetShopHave(SourceId, TargetId).Rows.Cast<DataRow>().Select(r => DataConvert.ToInt(r["id"])));
            foreach (DataRow row in products.Rows)
            {
                // Every row starts unticked.
                row["选择"] = false;
                row["目标店铺已有"] = has.Contains(DataConvert.ToInt(row["id"])) ? "是" : "";
            }
            // A new product list makes the old category map stale, so it is reset here.
            toSysSortIds = new Dictionary<int, int>();
            grid.DataSource = products;
            // Only the tick column is editable; every other column is for display.
            foreach (DataGridViewColumn c in grid.Columns) c.ReadOnly = c.Name != "选择";
        }

        private List<DataRow> Chosen()
        {
            // Commits a checkbox edit still in progress, so a tick made just before pressing a
            // button counts.
            grid.EndEdit();
            // Before any load the table has no tick column and no rows, so this returns an empty
            // list and every caller stops.
            return products.Rows.Cast<DataRow>().Where(r => r.Table.Columns.Contains("选择") && DataConvert.ToBoolean(r["选择"])).ToList();
        }

        private void MapSorts()
        {
            List<DataRow> rows = Chosen();
            if (rows.Count == 0) return;
            // Runs the category mapping for the ticked products' ids through U.Run. On a null
            // result the form keeps its state.
            NetShop.Common.ExcResult r = U.Run(this, lookups, "TranseferSort", "转换类目", SourceId, TargetId, rows.Select(row => DataConvert.ToInt(row["id"])).ToList());
            if (r == null) return;
            // The first result replaces the whole map, so a product mapped in an earlier run but
            // not ticked now loses its target category. The second result gives each product's
            // target category name.
            toSysSortIds = (Dictionary<int, int>)r.ResultList[0];
            Dictionary<int, string> names = (Dictionary<int, string>)r.ResultList[1];
            foreach (DataRow row in rows)
            {
                int id = DataConvert.ToInt(row["id"]);
                row["目标类目"] = names.ContainsKey(id) ? names[id] : "";
            }
        }

        private void SellProperties()
        {
            List<DataRow> rows = Chosen();
            if (rows.Count == 0) return;
            // Builds one DTO per ticked product, keyed by its id; a product not yet mapped gets
            // target category 0.
            Dictionary<int, ShopCopyDTO> dtos = rows.ToDictionary(row => DataConvert.ToInt(row["id"]), row => new ShopCopyDTO
            {
                SourcePrdId = DataConvert.ToInt(row["id"]),
                SourcePrdSortId = DataConvert.ToInt(row["spSortId"]),
                TargetPrdSortId = toSysSortIds.ContainsKey(DataConvert.ToInt(row["id"])) ? toSysSortIds[DataConvert.ToInt(row["id"])] : 0
            });
            // The DTOs are passed in and read back below, so the sell properties shown come from
            // those same objects after the call.
            NetShop.Common.ExcResult r = U.Run(this, lookups, "GetSellPro", "获取销售属性", dtos, SysId(cboSource), SysId(cboTarget));
            if (r == null) return;
            Dictionary<int, int> themes = (Dictionary<int, int>)r.ResultList[1];
            foreach (DataRow row in rows)
            {
                ShopCopyDTO dto = dtos[DataConvert.ToInt(row["id"])];
                // Shows the sell property names joined by commas, or nothing when the DTO has
                // none.
                row["销售属性"] = dto.DicSellProNameAndProId == null ? "" : string.Join(",", dto.DicSellProNameAndProId.Keys);
                // The second result maps source product ids to theme counts; a product without an
                // entry shows an empty cell.
                row["主题数"] = themes.ContainsKey(dto.SourcePrdId) ? themes[dto.SourcePrdId].ToString() : "";
            }
        }

        /// <summary>
        /// The variation themes of the current product's target category and the properties each
        /// asks for.
        /// </summary>
        private void ShowThemes()
        {
            if (grid.CurrentRow == null) return;
            int id = DataConvert.ToInt(((DataRowView)grid.CurrentRow.DataBoundItem)["id"]);
            // An unmapped product asks for the themes of category 0.
            int sortId = toSysSortIds.ContainsKey(id) ? toSysSortIds[id] : 0;
            List<string> lines = new List<string>();
            foreach (DataRow value in lookups.GetThemeValues(sortId).Rows)
            {
                // Runs one query per theme for its property names, so each line reads the theme
                // name, a colon, then its properties.
                IEnumerable<string> props = lookups.GetThemeProperties(DataConvert.ToInt(value["id"])).Rows.Cast<DataRow>().Select(p => DataConvert.ToString(p["name"]));
                lines.Add(value["name"] + "：" + string.Join("、", props));
            }
            MessageBox.Show(this, lines.Count == 0 ? "目标类目没有变体主题" : string.Join(Environment.NewLine, lines), Text);
        }

        private void Move()
        {
            List<DataRow> rows = Chosen();
            if (rows.Count == 0) return;
            // Every moved product goes into the same shop category: the chosen item's id as text,
            // or "0" when no category is chosen.
            string sortIds = U.SelectedId(cboShopSort).ToString();
            mover = new MoveProductController();
            // Product ids map to that category text. The category map, the target shop id, both
            // platform ids and the copy flag go with them. After the call, progress is followed
            // only by polling the controller's state.
            mover.BeginMoveProduct(rows.ToDictionary(row => DataConvert.ToInt(row["id"]), row => sortIds), toSysSortIds, null, TargetId, SysId(cboSource), SysId(cboTarget), chkCopy.Checked);
            timer.Start();
        }

        private void WatchMove()
        {
            // Shows the move's current step on every tick until it stops.
            lblState.Text = mover.CurOpereateInfo;
            if (!mover.IsStopMove) return;
            timer.Stop();
            // The final line gives the count of products the move lists as done. Only when its
            // failure map is non-empty does it add their names.
            lblState.Text = "完成：" + mover.LstGetProductIds.Count + "件商品已到目标店铺" + (mover.DicPrdIdAndName.Count > 0 ? "，失败：" + string.Join("、", mover.DicPrdIdAndName.Values) : "");
            // Reloading refreshes the column that marks products the target already has, and
            // clears the ticks, the step results and the category map.
            LoadProducts();
        }
    }
}
