/*
 * Edits a fixed set of product ids in bulk, one kind of change at a time. Each entry of the type
 * combo box is an EditType holding three actions. Choosing an entry resets the inputs, runs its
 * Load action to rebuild the shared table and binds that table to the grid. 计算 runs the current
 * type's Calc on the table rows, and 保存 runs its Save and then reloads the type. Loads and saves
 * go to the controller, with the rows field holding its entities, or to the presenter by operation
 * code. Both paths pass through RunController or RunPresenter, which set the progress bounds and
 * report the outcome.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShop.OperateUtil;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Batch edit of the products chosen in the product list: pick what to change, load the
    /// products, set the new values (in the grid, or with the inputs and 计算), save.
    /// </summary>
    public class BatchEditForm : Form
    {
        /// <summary>
        /// Both objects live as long as the form; each run resets their progress counters before it
        /// starts.
        /// </summary>
        private readonly BatchEditController controller = new BatchEditController();
        private readonly BatchEditPresenter presenter = new BatchEditPresenter();
        private readonly List<int> ids;
        private readonly int shopId;
        private readonly int sysId;
        private readonly ComboBox cboType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        /// <summary>
        /// Not a drop-down list, so text can also be typed; the loads fill it with Choice entries
        /// whose Value is what the saves send.
        /// </summary>
        private readonly ComboBox cboChoice = new ComboBox { Width = 160 };
        /// <summary>
        /// Operator read by the price and date computations of 计算; it starts at "=".
        /// </summary>
        private readonly ComboBox cboOpe = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 40 };
        /// <summary>
        /// The meaning of the three boxes depends on the type, as its hint tells, for example three
        /// shipping fees, or days, hour and minute.
        /// </summary>
        private readonly TextBox txtA = new TextBox { Width = 90 };
        private readonly TextBox txtB = new TextBox { Width = 90 };
        private readonly TextBox txtC = new TextBox { Width = 90 };
        private readonly CheckBox chkOption = new CheckBox { AutoSize = true };
        private readonly Label lblHint = new Label { AutoSize = true };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        /// <summary>
        /// Entities loaded through the controller; SaveRows and SaveProperty pair them with the
        /// table rows by position.
        /// </summary>
        private IList<EntityCustom> rows;
        /// <summary>
        /// Rebuilt by every Load action and bound to the grid by LoadType; the Calc and Save
        /// actions read and write it.
        /// </summary>
        private DataTable table;

        public BatchEditForm(List<int> ids, int shopId, int sysId)
        {
            this.ids = ids;
            this.shopId = shopId;
            this.sysId = sysId;
            Text = "批量编辑 (" + ids.Count + "个商品)";
            Width = 1000;
            Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            cboOpe.Items.AddRange(new object[] { "=", "+", "-", "*", "/" });
            cboOpe.SelectedIndex = 0;
            // EditTypes is an iterator; ToArray runs it once here, so each EditType and its
            // lambdas are created once and read this form's fields when they run.
            cboType.Items.AddRange(EditTypes().ToArray());
            cboType.SelectedIndexChanged += (s, e) => LoadType();

            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(new Label { Text = "修改", AutoSize = true });
            top.Controls.Add(cboType);
            top.Controls.Add(cboChoice);
            top.Controls.Add(cboOpe);
            top.Controls.Add(txtA);
            top.Controls.Add(txtB);
            top.Controls.Add(txtC);
            top.Controls.Add(chkOption);
            top.Controls.Add(U.NewButton("计算", () => Current.Calc()));
            // The type is reloaded after saving, so the grid shows the values as they now stand.
            top.Controls.Add(U.NewButton("保存", () => { Current.Save(); LoadType(); }));
            FlowLayoutPanel hint = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            hint.Controls.Add(lblHint);
            Controls.Add(grid);
            Controls.Add(hint);
            Controls.Add(top);
            // The first type is selected only when the form loads; the index change then triggers
            // LoadType, which reads the products.
            Load += (s, e) => cboType.SelectedIndex = 0;
        }

        private EditType Current
        {
            get { return (EditType)cboType.SelectedItem; }
        }

        /// <summary>
        /// Order matters: the hint is set before type.Load because LoadNums appends a warning to
        /// it, and the grid is bound after Load so it gets the table that load just built.
        /// </summary>
        private void LoadType()
        {
            EditType type = Current;
            // Clearing here is needed because the params overload of FillChoice appends to the
            // list without clearing it.
            cboChoice.Items.Clear();
            cboChoice.Text = "";
            txtA.Text = txtB.Text = txtC.Text = "";
            chkOption.Text = type.Option ?? "";
            // A null Option means the type has no checkbox, so it is hidden with empty text.
            chkOption.Visible = type.Option != null;
            lblHint.Text = type.Hint;
            type.Load();
            grid.DataSource = table;
        }

        /// <summary>
        /// What the screen can change: the controller loads and saves the title, price, quantity,
        /// properties and after-sale description; the presenter computes prices and dates, loads
        /// the quantities and saves the rest.
        /// </summary>
        private IEnumerable<EditType> EditTypes()
        {
            // Arguments in order: combo text, hint, checkbox text (null hides it), load, calc
            // (null becomes a no-op) and save.
            yield return new EditType("标题", "在表格中修改标题", null,
                () => LoadRows(BatchEditTypeEnum.Title, "name"), null, () => SaveRows(BatchEditTypeEnum.Title, false, "name"));
            // 计算 replaces each row's price with the presenter's result for its current price, the
            // chosen operator and the number in txtA; saving passes the checkbox as isSaveSell so
            // sale-property prices change as well.
            yield return new EditType("价格", "选运算并填数值，按“计算”得出新价格，也可在表格中修改", "同时修改销售属性的价格",
                () => LoadRows(BatchEditTypeEnum.Price, "skuId", "name", "price"),
                () => { foreach (DataRow r in table.Rows) r["price"] = presenter.ComputePrice(DataConvert.ToDecimal(r["price"]), cboOpe.Text, DataConvert.ToDecimal(txtA.Text)); },
                () => SaveRows(BatchEditTypeEnum.Price, chkOption.Checked, "price"));
            // 计算 only copies txtA into each newValue cell; SaveNums then reads newValue.
            yield return new EditType("库存", "在第一个框填库存，按“计算”填入新值列", null, LoadNums, FillNewValue, SaveNums);
            yield return new EditType("店铺分类", "选择店铺分类", null,
                () => { LoadGrid("batachdit_getdata", ids, "shopSortNames", null); FillChoice(controller.GetShopSortDt(shopId), "id", "sortName"); }, null, SaveShopSort);
            // Loading lists level-1 categories with no parent; 计算 replaces the choices with the
            // level-2 categories under the selected one, and saving uses whichever entry is
            // selected at that moment.
            yield return new EditType("系统类目", "选择类目；“计算”列出所选类目的下级", null,
                () => { LoadGrid("batachdit_getdata", ids, "spSortId", null); LoadSysSorts(new List<Entity>(), 1); },
                () => { if (cboChoice.SelectedItem != null) LoadSysSorts(new List<Entity> { SelectedSort() }, 2); }, SaveSysSort);
            yield return new EditType("运送方式", "选运费模板（或不用模板），三个框依次填平邮、快递、EMS运费", "卖家承担运费",
                () => { LoadGrid("batachdit_shipway_getdata", ids, "shipWay"); LoadShipTemplates(); }, null, SaveShipWay);
            // The save passes this form itself, the chosen on-sale mode, and txtB and txtC as hour
            // and minute.
            yield return new EditType("上架时间", "选上架方式；选运算并在第一个框填天数，按“计算”推算日期；后两个框填时、分", null,
                () => { LoadGrid("batachdit_getdata", ids, "onSellDate", null); FillChoice("立刻上架", "设定时间", "放入仓库"); }, ComputeDates,
                () => RunPresenter("batchedit_onsell", "保存上架时间", ids.Count, NewValues(), this, cboChoice.Text, txtB.Text, txtC.Text));
            yield return new EditType("出售方式", "选出售方式；勾选后第一个框填加价幅度", "同时修改加价幅度",
                () => { LoadGrid("batachdit_selltype_getdata", ids, "sellType"); FillChoice("一口价", "拍卖"); }, null,
                () => RunPresenter("batchedit_selltype", "保存出售方式", ids.Count, NewValues(), "sellType", cboChoice.Text, chkOption.Checked, txtA.Text));
            yield return new EditType("所在地", "第一个框填省份，第二个框填城市", null,
                () => LoadGrid("batachdit_getdata", ids, "city", null), null,
                () => RunPresenter("batchedit_city", "保存所在地", ids.Count, NewValues(), txtA.Text, txtB.Text));
            yield return new EditType("新旧程度", "选新旧程度", null,
                () => { LoadGrid("batachdit_neworold_getdata", ids, "newOrOld"); FillChoice("全新", "二手"); }, null,
                () => RunPresenter("batchedit_neworold", "保存新旧程度", ids.Count, NewValues(), "newOrOld", cboChoice.Text));
            yield return new EditType("有效期", "选有效期（天）", null,
                () => { LoadGrid("batachdit_yxq_getdata", ids, "validDate"); FillChoice("7", "14"); }, null,
                () => RunPresenter("batchedit_yxq", "保存有效期", ids.Count, NewValues(), "validDate", cboChoice.Text));
            yield return new EditType("类目属性", "选中一个商品作参照，其他商品取它的类目和属性", null,
                () => LoadRows(BatchEditTypeEnum.PrdProperty, "name", "sysId", "spSortId"), null, SaveProperty);
            yield return new EditType("售后说明", "选售后说明", null, LoadAfterSale, null, SaveAfterSale);
        }

        #region loading
        /// <summary>
        /// The controller's rows of the edit type, shown with the given columns.
        /// </summary>
        private void LoadRows(BatchEditTypeEnum type, params string[] columns)
        {
            // A count of 0 keeps Report silent on success, so loading shows a message only when it
            // fails.
            NetShop.Common.ExcResult r = RunController("GetBatchEditInfo", "读取商品", 0, ids, sysId, type);
            // A failed load leaves an empty list and a table with only the columns, so a later
            // save sends no rows.
            rows = r.ExcSuc ? (IList<EntityCustom>)r.ResultList[0] : new List<EntityCustom>();
            table = new DataTable();
            table.Columns.Add("id", typeof(int));
            foreach (string c in columns) table.Columns.Add(c, typeof(string));
            foreach (EntityCustom row in rows)
            {
                // Each row is the id followed by the named fields as strings, in column order;
                // columns ("skuId", "name", "price") give [id, skuId, name, price].
                table.Rows.Add(new object[] { row.GetInt("id") }.Concat(columns.Select(c => (object)row.GetString(c))).ToArray());
            }
        }

        /// <summary>
        /// A grid of the presenter: id, name, oldValue, newValue and the type's own columns.
        /// </summary>
        private void LoadGrid(string code, params object[] args)
        {
            ExcResult r = RunPresenter(code, "读取商品", 0, args);
            // The presenter's table is used as it comes; a failed load gives an empty table with
            // no columns.
            table = r.ExcSuc ? (DataTable)r.ResultList[0] : new DataTable();
        }

        private void LoadNums()
        {
            ExcResult r = RunPresenter("batachdit_nums_getdata", "读取库存", 0, ids, "nums");
            table = r.ExcSuc ? (DataTable)r.ResultList[0] : new DataTable();
            // The second result is a flag that some products share stock. The warning is appended
            // to the hint that LoadType has just set, so it does not pile up across reloads.
            if (r.ExcSuc && DataConvert.ToBoolean(r.ResultList[1]))
            {
                lblHint.Text += "。注意：有商品与其他商品共享库存，它们会一起修改";
            }
        }

        private void LoadSysSorts(IList<Entity> parents, int level)
        {
            // The current login user's name goes with the parent list and the level.
            ExcResult r = RunPresenter("batachdit_syssort_getdata", "读取类目", 0, parents, level, NetShop.OperateUtil.LoginOnLine.CurLoginUser.UserName);
            if (r.ExcSuc) FillChoice((DataTable)r.ResultList[0], "id", "name");
        }

        private Entity SelectedSort()
        {
            // Only the id is set; the entity serves as the parent for the level-2 query.
            Entity sort = new Entity("sys_sysSort");
            sort["id"] = ((Choice)cboChoice.SelectedItem).Value;
            return sort;
        }

        private void LoadShipTemplates()
        {
            FillChoice(controller.GetShipTpl(shopId), "id", "name");
            // The entry inserted at the top has value 0, so in SaveShipWay tplId 0 stands for no
            // template; the selection is reset to it.
            cboChoice.Items.Insert(0, new Choice(0, "不使用运费模板"));
            cboChoice.SelectedIndex = 0;
        }

        private void LoadAfterSale()
        {
            // afterSaleName is added after LoadRows, so it is a display-only column; SaveRows
            // copies only afterSaleId back. Each row costs one controller lookup.
            LoadRows(BatchEditTypeEnum.AfterSale, "name", "afterSaleId");
            table.Columns.Add("afterSaleName", typeof(string));
            foreach (DataRow r in table.Rows)
            {
                Entity afterSale = controller.GetAfterSaleById(DataConvert.ToString(r["afterSaleId"]), shopId);
                r["afterSaleName"] = afterSale == null ? "" : afterSale.GetString("name");
            }
            foreach (Entity e in controller.GetAfterSale(shopId))
            {
                // The choice value is the after-sale code, which SaveAfterSale writes into every
                // afterSaleId.
                cboChoice.Items.Add(new Choice(e.GetString("code"), e.GetString("name")));
            }
        }

        private void FillChoice(DataTable dt, string valueColumn, string textColumn)
        {
            cboChoice.Items.Clear();
            foreach (DataRow r in dt.Rows)
            {
                cboChoice.Items.Add(new Choice(r[valueColumn], DataConvert.ToString(r[textColumn])));
            }
            // An empty table leaves nothing selected; the saves that need a choice then return
            // without doing anything.
            if (cboChoice.Items.Count > 0) cboChoice.SelectedIndex = 0;
        }

        private void FillChoice(params string[] values)
        {
            cboChoice.Items.AddRange(values.Select(v => (object)new Choice(v, v)).ToArray());
            cboChoice.SelectedIndex = 0;
        }
        #endregion

        #region computing
        private void FillNewValue()
        {
            // The raw text is copied; SaveNums later converts it with DataConvert.ToInt.
            foreach (DataRow r in table.Rows) r["newValue"] = txtA.Text;
        }

        /// <summary>
        /// Each product's on-sale day worked out from its own (today when it has none).
        /// </summary>
        private void ComputeDates()
        {
            foreach (DataRow r in table.Rows)
            {
                // A product with no on-sale date (DBNull) is computed from today instead of its
                // own date.
                DateTime date = r["oldValue"] == DBNull.Value ? DateTime.Today : DataConvert.ToDateTime(r["oldValue"]);
                r["newValue"] = presenter.ComputeDate(date, cboOpe.Text, DataConvert.ToInt(txtA.Text));
            }
        }
        #endregion

        #region saving
        /// <summary>
        /// Saves the controller's rows with the grid's values of the given columns.
        /// </summary>
        private void SaveRows(BatchEditTypeEnum type, bool isSaveSell, params string[] columns)
        {
            grid.EndEdit();
            for (int i = 0; i < rows.Count; i++)
            {
                // rows[i] is paired with table.Rows[i], which holds because LoadRows built both in
                // the same order.
                foreach (string c in columns) rows[i][c] = table.Rows[i][c];
            }
            // The progress maximum counts distinct ids, so several rows of one product count once;
            // the run name is "保存" plus the type's text, for example "保存价格".
            RunController(type.ToString(), "保存" + Current, rows.Select(r => r.GetInt("id")).Distinct().Count(), rows, isSaveSell);
        }

        private void SaveNums()
        {
            grid.EndEdit();
            // New entities are built from the grid instead of the loaded ones: the id plus nums as
            // the integer of newValue. They replace rows.
            rows = table.Rows.Cast<DataRow>().Select(r =>
            {
                EntityCustom e = new EntityCustom();
                e["id"] = r["id"];
                e["nums"] = DataConvert.ToInt(r["newValue"]);
                return e;
            }).ToList();
            RunController(BatchEditTypeEnum.Nums.ToString(), "保存库存", rows.Count, rows, false);
        }

        private void SaveShopSort()
        {
            // Nothing selected means nothing is saved and no message appears.
            if (cboChoice.SelectedItem == null) return;
            // The whole id-to-name map of the shop's sorts is sent along with the chosen id, every
            // dictionary keyed by this form's shopId.
            Dictionary<int, string> all = controller.GetShopSortDt(shopId).Rows.Cast<DataRow>().ToDictionary(r => DataConvert.ToInt(r["id"]), r => DataConvert.ToString(r["sortName"]));
            RunPresenter("batchedit_shopsort", "保存店铺分类", ids.Count,
                new Dictionary<int, IList<int>> { { shopId, ids } },
                new Dictionary<int, Dictionary<int, string>> { { shopId, all } },
                new Dictionary<int, string> { { shopId, DataConvert.ToString(((Choice)cboChoice.SelectedItem).Value) } });
        }

        private void SaveSysSort()
        {
            if (cboChoice.SelectedItem == null) return;
            RunPresenter("batchedit_syssort", "保存系统类目", ids.Count, (IList<int>)ids,
                (IList<int>)new List<int> { DataConvert.ToInt(((Choice)cboChoice.SelectedItem).Value) }, NetShop.OperateUtil.LoginOnLine.CurLoginUser.UserName);
        }

        private void SaveShipWay()
        {
            // With no selection the id is 0, the same as the "不使用运费模板" entry.
            int tplId = cboChoice.SelectedItem == null ? 0 : DataConvert.ToInt(((Choice)cboChoice.SelectedItem).Value);
            RunPresenter("batchedit_shipway", "保存运送方式", ids.Count, (IList<int>)ids, chkOption.Checked ? "卖家承担运费" : "买家承担运费",
                txtA.Text, txtB.Text, txtC.Text, new Dictionary<int, int> { { shopId, tplId } });
        }

        /// <summary>
        /// The other products take the category and properties of the selected one.
        /// </summary>
        private void SaveProperty()
        {
            // A selected row is needed as the reference; without one nothing is saved.
            if (grid.SelectedRows.Count == 0) return;
            int refId = DataConvert.ToInt(grid.SelectedRows[0].Cells["id"].Value);
            EntityCustom reference = rows.First(r => r.GetInt("id") == refId);
            // The reference product's properties, each tagged with the reference's spSortId, so
            // the others take over its category too.
            IList<EditSortPropertyDTO> values = controller.GetProperty(false, refId, false).Rows.Cast<DataRow>().Select(r => new EditSortPropertyDTO
            {
                SortId = reference.GetInt("spSortId"),
                PropertyId = DataConvert.ToInt(r["propertyId"]),
                Name = DataConvert.ToString(r["name"]),
                Value = DataConvert.ToString(r["value"])
            }).ToList();
            // The other products are grouped by sysId, but the values are keyed only under the
            // reference's sysId; the progress count rows.Count - 1 leaves the reference out.
            Dictionary<int, IList<int>> prdIds = rows.Where(r => r.GetInt("id") != refId).GroupBy(r => r.GetInt("sysId"))
                .ToDictionary(g => g.Key, g => (IList<int>)g.Select(r => r.GetInt("id")).ToList());
            RunController(BatchEditTypeEnum.PrdProperty.ToString(), "保存类目属性", rows.Count - 1, prdIds,
                new Dictionary<int, IList<EditSortPropertyDTO>> { { reference.GetInt("sysId"), values } }, shopId);
        }

        private void SaveAfterSale()
        {
            if (cboChoice.SelectedItem == null) return;
            // The chosen code goes into every row, so SaveRows copies the same afterSaleId into
            // all the entities.
            foreach (DataRow r in table.Rows) r["afterSaleId"] = ((Choice)cboChoice.SelectedItem).Value;
            SaveRows(BatchEditTypeEnum.AfterSale, false, "afterSaleId");
        }

        /// <summary>
        /// The grid's new values by product.
        /// </summary>
        private Dictionary<int, string> NewValues()
        {
            grid.EndEdit();
            // Ids must be unique in the table, because ToDictionary throws ArgumentException on a
            // repeated key.
            return table.Rows.Cast<DataRow>().ToDictionary(r => DataConvert.ToInt(r["id"]), r => DataConvert.ToString(r["newValue"]));
        }
        #endregion

        #region running
        private NetShop.Common.ExcResult RunController(string code, string name, int count, params object[] args)
        {
            // Resetting before each run keeps the counts of an earlier run from carrying over.
            controller.CurProgress = 0;
            controller.MaxProgress = count;
            NetShop.Common.ExcResult r = U.Start(this, controller, code, name, args);
            Report(name, count, r.ExcSuc, r.Ex);
            return r;
        }

        private ExcResult RunPresenter(string code, string name, int count, params object[] args)
        {
            presenter.CurProgress = 0;
            presenter.MaxProgress = count;
            ExcResult r = U.Start(this, presenter, code, name, args);
            Report(name, count, r.ExcSuc, r.Ex);
            return r;
        }

        /// <summary>
        /// Tells how a save went (a load only when it failed).
        /// </summary>
        private void Report(string name, int count, bool suc, Exception ex)
        {
            // A failure is always shown, with an empty reason when no exception came back; success
            // is shown only for runs with a count, which the loads leave at 0.
            if (!suc)
            {
                MessageBox.Show(this, name + "失败：" + (ex == null ? "" : ex.Message), Text);
            }
            else if (count > 0)
            {
                MessageBox.Show(this, name + "完成", Text);
            }
        }
        #endregion

        /// <summary>
        /// An edit type: how its products are loaded, computed (计算) and saved.
        /// </summary>
        private class EditType
        {
            public EditType(string text, string hint, string option, Action load, Action calc, Action save)
            {
                Text = text;
                Hint = hint;
                Option = option;
                Load = load;
                // A missing calc becomes an empty action, so 计算 does nothing for types without
                // one.
                Calc = calc ?? (() => { });
                Save = save;
            }

            public string Text { get; private set; }
            public string Hint { get; private set; }
            public string Option { get; private set; }
            public Action Load { get; private set; }
            public Action Calc { get; private set; }
            public Action Save { get; private set; }

            /// <summary>
            /// Gives the combo box text and the names of the save runs.
            /// </summary>
            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// An entry of the choice box: the value saved and its text.
        /// </summary>
        private class Choice
        {
            /// <summary>
            /// Value is what the saves send, such as a sort id, template id or after-sale code;
            /// Text is only shown.
            /// </summary>
            public Choice(object value, string text)
            {
                Value = value;
                Text = text;
            }

            public object Value { get; private set; }
            public string Text { get; private set; }

            public override string ToString()
            {
                return Text;
            }
        }
    }
}
