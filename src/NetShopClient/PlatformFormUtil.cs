using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShop.Client.Controller;

namespace NetShop.Client.View
{
    /// <summary>
    /// What the forms share: buttons, grids, the shops (of a platform) and shop categories in lists,
    /// the chosen rows, running a controller's job with the progress form, printing, and labelled rows.
    /// </summary>
    internal static class PlatformFormUtil
    {
        public static Button NewButton(string text, Action click)
        {
            Button b = new Button { Text = text, AutoSize = true };
            b.Click += (s, e) => click();
            return b;
        }

        public static void AddButton(FlowLayoutPanel panel, string text, Action click)
        {
            panel.Controls.Add(NewButton(text, click));
        }

        /// <summary>
        /// The grid's columns (rows of columnName, headerText, isSelect) as check entries of the
        /// menu: a change is kept in the row, saved through save and shown through apply.
        /// </summary>
        public static void AddColumnChoices(ContextMenuStrip menu, DataTable columns, Action<string, bool> save, Action apply)
        {
            foreach (DataRow c in columns.Rows)
            {
                string name = DataConvert.ToString(c["columnName"]);
                ToolStripMenuItem item = new ToolStripMenuItem(DataConvert.ToString(c["headerText"])) { Checked = DataConvert.ToInt(c["isSelect"]) == 1, CheckOnClick = true };
                item.CheckedChanged += (s, e) =>
                {
                    c["isSelect"] = item.Checked ? 1 : 0;
                    save(name, item.Checked);
                    apply();
                };
                menu.Items.Add(item);
            }
        }

        /// <summary>
        /// Shows the grid column when its row of the columns (null: none) is chosen, under the row's header.
        /// </summary>
        public static void ShowColumn(DataGridViewColumn col, DataRow c)
        {
            col.Visible = c != null && DataConvert.ToInt(c["isSelect"]) == 1;
            if (c != null) col.HeaderText = DataConvert.ToString(c["headerText"]);
        }

        /// <summary>
        /// Two panes filling the form, first and second in them; the splitter goes to distance
        /// once the form is shown (the form's size is known only then).
        /// </summary>
        public static SplitContainer NewSplit(Form form, Orientation orientation, int distance, Control first, Control second)
        {
            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, Orientation = orientation };
            form.Load += (s, e) => split.SplitterDistance = distance;
            split.Panel1.Controls.Add(first);
            split.Panel2.Controls.Add(second);
            return split;
        }

        /// <summary>
        /// A drop-down list filling its cell.
        /// </summary>
        public static ComboBox NewList()
        {
            return new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        }

        public static DataGridView NewGrid()
        {
            return new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        }

        /// <summary>
        /// Fills the combo boxes with the user's shops of the platform sysId.
        /// </summary>
        public static void LoadShops(BaseController controller, int sysId, params ComboBox[] boxes)
        {
            AddShops(controller.GetShopList().Where(s => s.GetInt("sysId") == sysId), boxes);
            foreach (ComboBox box in boxes)
            {
                if (box.Items.Count > 0) box.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Adds the shops to each of the combo boxes (none chosen).
        /// </summary>
        public static void AddShops(IEnumerable<Entity> shops, params ComboBox[] boxes)
        {
            foreach (Entity shop in shops)
            {
                foreach (ComboBox box in boxes)
                {
                    box.Items.Add(new ProductListForm.Item(shop.GetInt("id"), shop.GetString("name")));
                }
            }
        }

        /// <summary>
        /// The rows (categories, shop categories) as list entries: their id and the text of nameColumn.
        /// </summary>
        public static object[] Items(DataTable rows, string nameColumn)
        {
            return rows.Rows.Cast<DataRow>().Select(row => (object)new ProductListForm.Item(DataConvert.ToInt(row["id"]), DataConvert.ToString(row[nameColumn]))).ToArray();
        }

        /// <summary>
        /// The rows (a table or list) in the list box, showing the display member, valued by the value member.
        /// </summary>
        public static void Bind(ListControl box, object rows, string display, string value)
        {
            box.DisplayMember = display;
            box.ValueMember = value;
            box.DataSource = rows;
        }

        /// <summary>
        /// A copy of the rows (id and the display column) in the combo box, headed by the choice
        /// standing for all: id 0, shown as all.
        /// </summary>
        public static void BindAll(ComboBox box, DataTable rows, string display, string all)
        {
            DataTable choices = rows.Copy();
            DataRow first = choices.NewRow();
            first["id"] = 0;
            first[display] = all;
            choices.Rows.InsertAt(first, 0);
            Bind(box, choices, display, "id");
        }

        public static int SelectedId(ComboBox box)
        {
            return box.SelectedItem == null ? 0 : ((ProductListForm.Item)box.SelectedItem).Id;
        }

        public static List<int> SelectedIds(DataGridView grid)
        {
            return grid.SelectedRows.Cast<DataGridViewRow>().Select(r => DataConvert.ToInt(r.Cells["id"].Value)).OrderBy(i => i).ToList();
        }

        /// <summary>
        /// Runs a job of the controller with the progress form, which tells "正在(name)...".
        /// </summary>
        public static NetShop.Common.ExcResult Start(Form owner, NetShop.Common.IWaitExcFinish controller, string code, string name, params object[] args)
        {
            controller.ExcCode = code;
            controller.ExcName = name;
            controller.ExcText = "正在" + name + "...";
            return ProgressForm.Run(owner, controller, args);
        }

        /// <summary>
        /// Start for a presenter.
        /// </summary>
        public static NetShopClientPresenter.ExcResult Start(Form owner, NetShopClientPresenter.IWaitExcFinish presenter, string code, string name, params object[] args)
        {
            presenter.ExcCode = code;
            presenter.ExcName = name;
            presenter.ExcText = "正在" + name + "...";
            return ProgressForm.Run(owner, presenter, args);
        }

        /// <summary>
        /// Runs a job of the controller with the progress form; null (after a message) when it failed.
        /// </summary>
        public static NetShop.Common.ExcResult Run(Form owner, BaseController controller, string code, string name, params object[] args)
        {
            NetShop.Common.ExcResult r = Start(owner, controller, code, name, args);
            if (!r.ExcSuc)
            {
                MessageBox.Show(owner, name + "失败：" + (r.Ex == null ? "" : r.Ex.Message), owner.Text);
                return null;
            }
            return r;
        }

        /// <summary>
        /// Runs a job that gives the number of products it failed on, and tells that number.
        /// </summary>
        public static void RunCounted(Form owner, BaseController controller, string code, string name, params object[] args)
        {
            NetShop.Common.ExcResult r = Run(owner, controller, code, name, args);
            if (r != null && r.ResultList.Count > 0 && DataConvert.ToInt(r.ResultList[0]) > 0)
            {
                MessageBox.Show(owner, "有" + r.ResultList[0] + "个商品" + name + "失败", owner.Text);
            }
        }

        /// <summary>
        /// Runs the save; when it throws, logs and tells it, else closes the form with OK.
        /// </summary>
        public static void SaveAndClose(Form form, BaseController controller, Action save)
        {
            try
            {
                save();
            }
            catch (Exception ex)
            {
                controller.WriteLog(ex);
                MessageBox.Show(form, "保存失败：" + ex.Message, form.Text);
                return;
            }
            form.DialogResult = DialogResult.OK;
            form.Close();
        }

        /// <summary>
        /// SaveAndClose in one transaction, rolled back when the save throws.
        /// </summary>
        public static void SaveInTransactionAndClose(Form form, BaseController controller, Action<IDbHelper> save)
        {
            IDbHelper helper = DbHelperFactory.GetDbHelper();
            helper.BeginTransaction();
            SaveAndClose(form, controller, () =>
            {
                try
                {
                    save(helper);
                    helper.Commit();
                }
                catch
                {
                    helper.Rollback();
                    throw;
                }
            });
        }

        /// <summary>
        /// The shop categories in the list, those of the product's shopSortIds (comma separated) checked.
        /// </summary>
        public static void ShowShopSorts(CheckedListBox box, DataTable sorts, string shopSortIds)
        {
            box.Items.AddRange(Items(sorts, "sortName"));
            string[] ids = (shopSortIds ?? "").Split(',');
            for (int i = 0; i < box.Items.Count; i++)
            {
                box.SetItemChecked(i, ids.Contains(((ProductListForm.Item)box.Items[i]).Id.ToString()));
            }
        }

        /// <summary>
        /// The checked shop categories, by id.
        /// </summary>
        public static Dictionary<int, string> CheckedSorts(CheckedListBox box)
        {
            return box.CheckedItems.Cast<ProductListForm.Item>().ToDictionary(i => i.Id, i => i.Name);
        }

        /// <summary>
        /// 添加图片 (a file chosen) and 移除图片 (the chosen one) for the list of pictures.
        /// </summary>
        public static void AddPictureButtons(FlowLayoutPanel buttons, ListBox pictures)
        {
            buttons.Controls.Add(NewButton("添加图片", () =>
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Filter = "图片|*.jpg;*.jpeg;*.png;*.gif;*.bmp" })
                {
                    if (dialog.ShowDialog(buttons.FindForm()) == DialogResult.OK) pictures.Items.Add(dialog.FileName);
                }
            }));
            buttons.Controls.Add(NewButton("移除图片", () => { if (pictures.SelectedItem != null) pictures.Items.Remove(pictures.SelectedItem); }));
        }

        /// <summary>
        /// A label (anchored as given, else at the top left) and a control as one row of a two-column panel.
        /// </summary>
        public static void AddRow(TableLayoutPanel panel, string label, Control control, AnchorStyles labelAnchor = AnchorStyles.Top | AnchorStyles.Left)
        {
            panel.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = labelAnchor });
            panel.Controls.Add(control);
        }

        /// <summary>
        /// Prints the document (none: nothing) on the printer the user picks in the print dialog;
        /// false when nothing was printed.
        /// </summary>
        public static bool Print(Form owner, PrintDocument document)
        {
            if (document == null) return false;
            using (PrintDialog dialog = new PrintDialog { Document = document, UseEXDialog = true })
            {
                if (dialog.ShowDialog(owner) != DialogResult.OK) return false;
            }
            // Mono's preview leaves its own controller on the document, which would print to the preview again.
            document.PrintController = new StandardPrintController();
            document.Print();
            return true;
        }

        public static TableLayoutPanel NewPanel()
        {
            TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8), AutoScroll = true };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            return panel;
        }
    }
}
