/*
 * Lets the user pick which columns of a grid are shown and in what order: hidden columns sit on
 * the left, shown ones on the right. On Load the controller returns every column and the shown
 * ones for the given control and file. The shown list keeps the order it is returned in, and the
 * hidden list gets the rest. Buttons move items between the lists or shift a shown item. Save
 * hands the shown names in order, with the grid's id, to the controller.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using NetShop.Client.Controller;

namespace NetShop.Client.View
{
    /// <summary>
    /// Which columns a grid shows and in what order.
    /// </summary>
    public class SetColunmSortForm : Form
    {
        private readonly SetColunmSortController controller = new SetColunmSortController();
        private readonly ListBox lstHidden = new ListBox { Dock = DockStyle.Fill };
        private readonly ListBox lstShown = new ListBox { Dock = DockStyle.Fill };
        /// <summary>
        /// Taken from the rows of all columns. Each row overwrites it, so the value saved is the
        /// one from the last row.
        /// </summary>
        private int gridViewId;

        public SetColunmSortForm(string controlName, string fileName)
        {
            Text = "设置列顺序";
            Width = 460;
            Height = 340;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            AddButton(buttons, "显示 >", (s, e) => MoveItem(lstHidden, lstShown));
            AddButton(buttons, "< 隐藏", (s, e) => MoveItem(lstShown, lstHidden));
            AddButton(buttons, "上移", (s, e) => Shift(-1));
            AddButton(buttons, "下移", (s, e) => Shift(1));
            AddButton(buttons, "保存", (s, e) => Save());
            TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3 };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            panel.Controls.Add(lstHidden, 0, 0);
            panel.Controls.Add(buttons, 1, 0);
            panel.Controls.Add(lstShown, 2, 0);
            Controls.Add(panel);
            Load += (s, e) =>
            {
                DataTable all, shown;
                controller.OnLoad(controlName, fileName, out all, out shown);
                foreach (DataRow row in shown.Rows) lstShown.Items.Add(row["columnName"]);
                foreach (DataRow row in all.Rows)
                {
                    gridViewId = Convert.ToInt32(row["gridViewId"]);
                    // A column already in the shown list is skipped, so it isn't also listed as
                    // hidden.
                    if (!lstShown.Items.Contains(row["columnName"])) lstHidden.Items.Add(row["columnName"]);
                }
            };
        }

        private static void AddButton(FlowLayoutPanel panel, string text, EventHandler click)
        {
            Button b = new Button { Text = text, Width = 80 };
            b.Click += click;
            panel.Controls.Add(b);
        }

        private static void MoveItem(ListBox from, ListBox to)
        {
            if (from.SelectedItem == null) return;
            // Adds the item at the end of the target list, so a newly shown column comes last
            // until shifted.
            to.Items.Add(from.SelectedItem);
            from.Items.Remove(from.SelectedItem);
        }

        private void Shift(int step)
        {
            int i = lstShown.SelectedIndex;
            // Does nothing when no item is selected or the move would pass either end. With 4
            // items, shifting index 3 by +1 is ignored.
            if (i < 0 || i + step < 0 || i + step >= lstShown.Items.Count) return;
            object item = lstShown.Items[i];
            lstShown.Items.RemoveAt(i);
            lstShown.Items.Insert(i + step, item);
            // Reselects the moved item so repeated clicks keep moving it.
            lstShown.SelectedIndex = i + step;
        }

        private void Save()
        {
            // The controller returns the error instead of throwing; null means saved, and only
            // then does the form close.
            Exception ex = controller.OnSave(lstShown.Items.Cast<object>().Select(Convert.ToString).ToArray(), gridViewId);
            MessageBox.Show(this, ex == null ? "保存成功" : "保存失败：" + ex.Message);
            if (ex == null) Close();
        }
    }
}
