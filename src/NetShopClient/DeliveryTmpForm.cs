/*
 * Lists delivery-note templates in the grid and edits the selected one through a name field, a
 * show flag and a checked list of printable columns. The checked list is filled from
 * DeliveryNoteColumns.Headers in its enumeration order, and ShowTemplate and SaveTemplate map list
 * positions back to Headers keys in that same order, so position i means the i-th key throughout.
 * templates holds the entries in the order their grid rows were added, so a selected row's index
 * picks its template. current is the template being edited; Id 0 marks a new one, which
 * SaveTemplate checks for a taken name and DeleteTemplate skips.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The delivery-note templates: the system ones and the user's own (all, or only the shown
    /// ones), and the chosen one's name and printed columns. A name already taken is refused.
    /// </summary>
    public class DeliveryTmpForm : Form
    {
        private readonly DeliveryTmpController controller = new DeliveryTmpController();
        private readonly CheckBox chkShownOnly = new CheckBox { Text = "只看显示的模板", AutoSize = true };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
        private readonly TextBox txtName = new TextBox { Width = 160 };
        private readonly CheckBox chkShow = new CheckBox { Text = "显示", AutoSize = true, Checked = true };
        private readonly CheckedListBox lstColumns = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        /// <summary>
        /// Rebuilt by LoadList in the same order as the grid's rows.
        /// </summary>
        private List<DeliveryTemplateDTO> templates = new List<DeliveryTemplateDTO>();
        private DeliveryTemplateDTO current = new DeliveryTemplateDTO();

        public DeliveryTmpForm()
        {
            Text = "发货单模板";
            Width = 860;
            Height = 480;
            StartPosition = FormStartPosition.CenterParent;
            ToolStrip tools = new ToolStrip { Dock = DockStyle.Top };
            // A new template has Id 0 and starts with three columns checked: row number, item name
            // and quantity.
            tools.Items.Add("新建", null, (s, e) => ShowTemplate(new DeliveryTemplateDTO { ColumnNames = "rowNumber,itemName,nums" }));
            tools.Items.Add("保存", null, (s, e) => SaveTemplate());
            tools.Items.Add("删除", null, (s, e) => DeleteTemplate());
            foreach (KeyValuePair<string, string> c in DeliveryNoteColumns.Headers) lstColumns.Items.Add(c.Value);
            chkShownOnly.CheckedChanged += (s, e) => LoadList();
            grid.SelectionChanged += (s, e) =>
            {
                // The row index is used directly as the index into templates, since LoadList adds
                // one row per template in list order.
                if (grid.SelectedRows.Count > 0) ShowTemplate(templates[grid.SelectedRows[0].Index]);
            };
            FlowLayoutPanel editor = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            editor.Controls.AddRange(new Control[] { new Label { Text = "名称", AutoSize = true }, txtName, chkShow, new Label { Text = "打印的列：", AutoSize = true } });
            SplitContainer split = U.NewSplit(this, Orientation.Vertical, 420, grid, lstColumns);
            split.Panel1.Controls.Add(chkShownOnly);
            chkShownOnly.Dock = DockStyle.Top;
            split.Panel2.Controls.Add(editor);
            Controls.Add(split);
            Controls.Add(tools);
            Load += (s, e) => LoadList();
        }

        /// <summary>
        /// The system templates, then the user's own.
        /// </summary>
        private void LoadList()
        {
            List<DeliveryTemplateDTO> own;
            // With the filter on, only the user's shown templates are requested; otherwise null
            // asks for all of them.
            Exception ex = controller.OnLoadTmp(chkShownOnly.Checked ? true : (bool?)null, out own);
            // After an error the list is still rebuilt, with the system templates and whatever own
            // list came back.
            if (ex != null) MessageBox.Show(this, "获取模板列表出现异常：" + ex.Message);
            // System templates come first, filtered by IsShow only when the checkbox is on, then
            // the user's own; a null own list counts as empty.
            templates = controller.GetSystemTmpList(true).Where(t => !chkShownOnly.Checked || t.IsShow).Concat(own ?? new List<DeliveryTemplateDTO>()).ToList();
            DataTable dt = new DataTable();
            dt.Columns.Add("名称");
            dt.Columns.Add("系统模板", typeof(bool));
            dt.Columns.Add("显示", typeof(bool));
            foreach (DeliveryTemplateDTO t in templates) dt.Rows.Add(t.Name, t.IsSystem, t.IsShow);
            grid.DataSource = dt;
        }

        private void ShowTemplate(DeliveryTemplateDTO dto)
        {
            current = dto;
            txtName.Text = dto.Name;
            chkShow.Checked = dto.IsShow;
            string[] columns = (dto.ColumnNames ?? "").Split(',');
            int i = 0;
            // i walks the keys in the order the items were added, so each item gets the check
            // state of its own key; names in ColumnNames that are not Headers keys are ignored.
            foreach (string c in DeliveryNoteColumns.Headers.Keys) lstColumns.SetItemChecked(i++, columns.Contains(c));
        }

        private void SaveTemplate()
        {
            // Only a new template, Id 0, is checked against names already taken.
            if (current.Id == 0 && controller.isHasTmpName(txtName.Text) != null)
            {
                MessageBox.Show(this, "模板名称已存在");
                return;
            }
            List<string> keys = DeliveryNoteColumns.Headers.Keys.ToList();
            DeliveryTemplateDTO dto = new DeliveryTemplateDTO
            {
                Id = current.Id,
                Name = txtName.Text,
                IsShow = chkShow.Checked,
                ColumnNames = string.Join(",", lstColumns.CheckedIndices.Cast<int>().Select(i => keys[i]))
            };
            Exception ex = controller.OnSave(dto);
            if (ex != null) MessageBox.Show(this, "保存模板失败：" + ex.Message);
            else LoadList();
        }

        private void DeleteTemplate()
        {
            // A template with Id 0 has never been saved, so there is nothing to delete.
            if (current.Id == 0) return;
            Exception ex = controller.OnDelete(current.Id);
            if (ex != null) MessageBox.Show(this, "删除模板失败：" + ex.Message);
            else LoadList();
        }
    }
}
