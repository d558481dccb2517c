/*
 * Lists the courier-bill templates and edits the selected one. LoadList asks the controller
 * directly; it runs when the shown-only box changes, after a change, and after a refresh from the
 * system templates. The first load, loading one template, restoring, saving, deleting and copying
 * go through the presenter, which answers through the After methods of ILogisticsTemplateView.
 * selectId carries the template to select again across reloads: it is set on selection, after a
 * commit and after an add, and ShowList reads it. current is the template in the editor, and each
 * edit action does nothing while it is null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using NetShop.Client.Controller;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The courier-bill templates: the list (all, or only the shown ones), and the chosen one in the
    /// editor: name, size, goods text settings and printed fields. Saving a system template makes
    /// the user's copy of it.
    /// </summary>
    public class LogisticsTemplateForm : Form, ILogisticsTemplateView
    {
        private readonly LogisticsTemplateController controller = new LogisticsTemplateController();
        private readonly LogisticsTemplatePresenter presenter;
        private readonly CheckBox chkShownOnly = new CheckBox { Text = "只看显示的模板", AutoSize = true };
        private readonly DataGridView gridTemplates = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
        private readonly TextBox txtName = new TextBox { Width = 160 };
        private readonly Label lblCompany = new Label { AutoSize = true };
        private readonly CheckBox chkShow = new CheckBox { Text = "显示", AutoSize = true };
        private readonly NumericUpDown numWidth = new NumericUpDown { Maximum = 1000, Width = 55 };
        private readonly NumericUpDown numHeight = new NumericUpDown { Maximum = 1000, Width = 55 };
        private readonly CheckBox chkName = new CheckBox { Text = "商品名称", AutoSize = true };
        private readonly CheckBox chkShortName = new CheckBox { Text = "商品简称", AutoSize = true };
        private readonly CheckBox chkCode = new CheckBox { Text = "商家编码", AutoSize = true };
        private readonly CheckBox chkSellProperty = new CheckBox { Text = "销售属性", AutoSize = true };
        private readonly CheckBox chkNums = new CheckBox { Text = "数量", AutoSize = true };
        private readonly DataGridView gridItems = new DataGridView { Dock = DockStyle.Fill };
        /// <summary>
        /// The list holds the NetShop.Client.DTO type. current and the presenter calls use the
        /// NetShopClientDTO type of the same name, taken from the using lines.
        /// </summary>
        private List<NetShop.Client.DTO.LogisticsTemplateDTO> templates = new List<NetShop.Client.DTO.LogisticsTemplateDTO>();
        private LogisticsTemplateDTO current;
        private int selectId;

        public LogisticsTemplateForm()
        {
            presenter = new LogisticsTemplatePresenter(this);
            Text = "快递单模板";
            Width = 1100;
            Height = 620;
            StartPosition = FormStartPosition.CenterParent;
            ToolStrip tools = new ToolStrip { Dock = DockStyle.Top };
            tools.Items.Add("新建", null, (s, e) => AddTemplate());
            tools.Items.Add("复制", null, (s, e) => CopyTemplate());
            tools.Items.Add("保存", null, (s, e) => SaveTemplate());
            // The presenter restores the template in the editor, and AfterReduction shows whatever
            // it returns.
            tools.Items.Add("还原", null, (s, e) => { if (current != null) presenter.onReduction(current); });
            tools.Items.Add("删除", null, (s, e) => DeleteTemplate());
            // This refresh and the reload that follows run synchronously on the UI thread.
            tools.Items.Add("从系统模板刷新", null, (s, e) => { controller.ReflashSelfTemplateBySys(); LoadList(); });
            chkShownOnly.CheckedChanged += (s, e) => LoadList();
            gridTemplates.SelectionChanged += (s, e) => OnSelect();
            FlowLayoutPanel editor = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            editor.Controls.AddRange(new Control[] { new Label { Text = "名称", AutoSize = true }, txtName, lblCompany, chkShow,
                new Label { Text = "宽(mm)", AutoSize = true }, numWidth, new Label { Text = "高(mm)", AutoSize = true }, numHeight,
                new Label { Text = "商品信息打印：", AutoSize = true }, chkName, chkShortName, chkCode, chkSellProperty, chkNums });
            Panel right = new Panel { Dock = DockStyle.Fill };
            right.Controls.Add(gridItems);
            right.Controls.Add(editor);
            SplitContainer split = U.NewSplit(this, Orientation.Vertical, 380, gridTemplates, right);
            split.Panel1.Controls.Add(chkShownOnly);
            chkShownOnly.Dock = DockStyle.Top;
            Controls.Add(split);
            Controls.Add(tools);
            Load += (s, e) => presenter.OnLoadTmp();
        }

        private void LoadList()
        {
            List<NetShop.Client.DTO.LogisticsTemplateDTO> list;
            // A checked box passes true. An unchecked box passes null, not false.
            Exception ex = controller.OnLoadTmp(chkShownOnly.Checked ? true : (bool?)null, out list);
            ShowList(list, ex);
        }

        public void AfterLoadTmp(List<LogisticsTemplateDTO> lgstTmpDTO, Exception ex)
        {
            // Cast succeeds only when each element is a NetShop.Client.DTO.LogisticsTemplateDTO at
            // run time. A null list is shown as an empty one.
            ShowList(lgstTmpDTO == null ? null : lgstTmpDTO.Cast<NetShop.Client.DTO.LogisticsTemplateDTO>().ToList(), ex);
        }

        private void ShowList(List<NetShop.Client.DTO.LogisticsTemplateDTO> list, Exception ex)
        {
            // The exception is shown, but the list is still rebuilt, empty when there is none.
            if (ex != null) MessageBox.Show(this, "获取模板列表出现异常：" + ex.Message);
            templates = list ?? new List<NetShop.Client.DTO.LogisticsTemplateDTO>();
            DataTable dt = new DataTable();
            dt.Columns.Add("编号", typeof(int));
            dt.Columns.Add("名称");
            dt.Columns.Add("快递公司");
            dt.Columns.Add("系统模板", typeof(bool));
            dt.Columns.Add("显示", typeof(bool));
            foreach (NetShop.Client.DTO.LogisticsTemplateDTO t in templates)
            {
                Exception nameEx;
                dt.Rows.Add(t.LogisticsId, t.Name, controller.GetShipCompanyName(t.ShipCompanyId, out nameEx), t.IsBase, t.IsShow);
            }
            // selectId is copied before binding. Setting DataSource can raise SelectionChanged,
            // and OnSelect would then overwrite selectId with the id of whatever row the grid
            // selects on its own.
            int wanted = selectId;
            gridTemplates.DataSource = dt;
            foreach (DataGridViewRow row in gridTemplates.Rows)
            {
                // Cell 0 is the int-typed 编号 column, which holds LogisticsId.
                if ((int)row.Cells[0].Value == wanted) row.Selected = true;
            }
            // OnSelect is called explicitly, so that an empty list or no matching row still loads
            // or clears the editor.
            OnSelect();
        }

        private NetShop.Client.DTO.LogisticsTemplateDTO Selected()
        {
            if (gridTemplates.SelectedRows.Count == 0) return null;
            int id = (int)gridTemplates.SelectedRows[0].Cells[0].Value;
            // The row's id is matched back to the list held in templates. If no template matches,
            // the result is null and the editor is cleared.
            return templates.FirstOrDefault(t => t.LogisticsId == id);
        }

        private void OnSelect()
        {
            NetShop.Client.DTO.LogisticsTemplateDTO t = Selected();
            if (t == null)
            {
                ShowTemplate(null);
                return;
            }
            selectId = t.LogisticsId;
            // Only the id is sent. The presenter loads the whole template and answers in
            // AfterLoad.
            presenter.OnLoad(new LogisticsTemplateDTO { LogisticsId = t.LogisticsId });
        }

        public void AfterLoad(List<LogisticsTemplateDTO> lgstTmpDTO, Exception ex)
        {
            if (ex != null) MessageBox.Show(this, "加载模板出现异常：" + ex.Message);
            // The first loaded template is shown, or the editor is cleared when there is none.
            ShowTemplate(lgstTmpDTO == null ? null : lgstTmpDTO.FirstOrDefault());
        }

        private void ShowTemplate(LogisticsTemplateDTO dto)
        {
            current = dto;
            txtName.Text = dto == null ? "" : dto.Name;
            chkShow.Checked = dto != null && dto.IsShow;
            // The NumericUpDown controls take only values from 0 to 1000, their own range.
            numWidth.Value = dto == null ? 0 : dto.Width;
            numHeight.Value = dto == null ? 0 : dto.Height;
            chkName.Checked = dto != null && dto.LabelShow.proNameIsShow;
            chkShortName.Checked = dto != null && dto.LabelShow.proShortNameIsShow;
            chkCode.Checked = dto != null && dto.LabelShow.proCodeIsShow;
            chkSellProperty.Checked = dto != null && dto.LabelShow.ProSellPropertyIsShow;
            chkNums.Checked = dto != null && dto.LabelShow.proNumsIsShow;
            // The grid is bound to current's own Items. SaveTemplate passes that same Items object
            // on as the edited items.
            gridItems.DataSource = dto == null ? null : dto.Items;
            // The company name arrives later in AfterGetShipCompanyName. Until then the label
            // keeps its previous text.
            if (dto != null) presenter.onGetShipCompanyName(dto.ShipCompanyId);
        }

        public void AfterGetShipCompanyName(Exception ex, string shipCompanyName)
        {
            // The system-template note is based on current at the moment the name arrives.
            lblCompany.Text = "快递公司：" + shipCompanyName + (current != null && current.IsBase ? "（系统模板，保存后成为自己的模板）" : "");
        }

        private void SaveTemplate()
        {
            if (current == null) return;
            // EndEdit commits a cell that is still being edited before Items is passed on.
            gridItems.EndEdit();
            // edited has no LogisticsId of its own. The presenter receives both the new values and
            // the template they came from, current.
            LogisticsTemplateDTO edited = new LogisticsTemplateDTO
            {
                Name = txtName.Text,
                ShipCompanyId = current.ShipCompanyId,
                IsShow = chkShow.Checked,
                Width = (int)numWidth.Value,
                Height = (int)numHeight.Value,
                Items = current.Items
            };
            edited.LabelShow.proNameIsShow = chkName.Checked;
            edited.LabelShow.proShortNameIsShow = chkShortName.Checked;
            edited.LabelShow.proCodeIsShow = chkCode.Checked;
            edited.LabelShow.ProSellPropertyIsShow = chkSellProperty.Checked;
            edited.LabelShow.proNumsIsShow = chkNums.Checked;
            presenter.OnCommit(edited, current);
        }

        public void AfterCommit(Exception ex, LogisticsTemplateDTO shipTemplate)
        {
            if (ex != null)
            {
                MessageBox.Show(this, "保存模板失败：" + ex.Message);
                return;
            }
            // The template returned by the save is the one selected after the reload. For a system
            // template, that is the user's copy.
            selectId = shipTemplate.logisticsId;
            LoadList();
        }

        public void AfterReduction(LogisticsTemplateDTO dto, Exception ex)
        {
            if (ex != null) MessageBox.Show(this, "还原模板出现异常：" + ex.Message);
            ShowTemplate(dto);
        }

        private void DeleteTemplate()
        {
            if (current == null) return;
            // Nothing is deleted unless the user answers Yes.
            if (MessageBox.Show(this, "删除模板“" + current.Name + "”？", "删除", MessageBoxButtons.YesNo) != DialogResult.Yes) return;
            presenter.OnDelete(current.LogisticsId);
        }

        public void AfterDelete(Exception ex)
        {
            if (ex != null) MessageBox.Show(this, "删除模板失败：" + ex.Message);
            // The list is reloaded even after a failure, so it shows what is stored.
            LoadList();
        }

        private void AddTemplate()
        {
            using (AddLgstTmpForm f = new AddLgstTmpForm())
            {
                // Only an OK result continues. The dialog's AddedId becomes the row that is
                // selected after the reload.
                if (f.ShowDialog(this) != DialogResult.OK) return;
                selectId = f.AddedId;
            }
            LoadList();
        }

        /// <summary>
        /// Adds a copy of the chosen template under a new name.
        /// </summary>
        private void CopyTemplate()
        {
            if (current == null) return;
            AddLgstTmpDTO dto = new AddLgstTmpDTO();
            // For example, "模板A" is copied as "模板A副本". PrototypeId names the template the copy is
            // made from.
            dto.LogisticsTemplateDTO.Name = current.Name + "副本";
            dto.LogisticsTemplateDTO.PrototypeId = current.LogisticsId;
            // selectId is not changed, so the reload after the copy keeps the current template
            // selected.
            presenter.OnSaveTmp(dto);
        }

        public void AfterSaveTmp(Exception ex)
        {
            if (ex != null) MessageBox.Show(this, "复制模板失败：" + ex.Message);
            // The list is reloaded whether or not the copy succeeded.
            LoadList();
        }
    }
}
