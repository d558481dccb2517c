/*
 * Edits product descriptions in two copies that must be kept in step by id. list holds the
 * entities the controller works on. dtos is the presenter's list, shown in the grid and saved.
 * Without "忽略HTML", the controller edits list and FromController copies its new text or match info
 * into dtos. With it, the presenter edits dtos directly and the grid is only refreshed. A blank
 * browser page is loaded, and when its document completes the descriptions are reformatted through
 * it. It also renders the selected row's preview. Save runs the presenter with progress, then
 * writes the saved texts back into list and clears the controller's temporary edits.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using DataUtil;
using NetShop.Client.Controller;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using NetShopEngine;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Finds and replaces text in the descriptions of the products chosen in the product list,
    /// shows the changes first (新描述) and saves them. The controller previews the changes; with
    /// "忽略HTML" the presenter does, and the presenter saves.
    /// </summary>
    public class EditDescriptionForm : Form, IEditDescriptionView
    {
        /// <summary>
        /// Used only to run the browser formatting step.
        /// </summary>
        private readonly BatchEditController batchController = new BatchEditController();
        /// <summary>
        /// Loaded in the constructor and handed to controller; FromController and Save match its
        /// entities to dtos by id.
        /// </summary>
        private readonly IList<EntityCustom> list;
        private readonly EditDescriptionController controller;
        private readonly EditDescriptionViewPresenter presenter;
        /// <summary>
        /// Replaced by SetProductList; until then it is empty, so FromController and Save do
        /// nothing to the grid.
        /// </summary>
        private List<EditDescriptionDTO> dtos = new List<EditDescriptionDTO>();
        private readonly BindingSource binding = new BindingSource();
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
        private readonly MyWebBrowser browser = new MyWebBrowser { Dock = DockStyle.Right, Width = 300 };
        private readonly TextBox txtPreview = new TextBox { Dock = DockStyle.Bottom, Height = 120, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        private readonly TextBox txtFind = new TextBox { Width = 140 };
        private readonly TextBox txtReplace = new TextBox { Width = 140 };
        private readonly TextBox txtHead = new TextBox { Width = 140 };
        private readonly TextBox txtFoot = new TextBox { Width = 140 };
        private readonly CheckBox chkCase = new CheckBox { Text = "忽略大小写", AutoSize = true };
        private readonly CheckBox chkBSD = new CheckBox { Text = "忽略全半角", AutoSize = true };
        private readonly CheckBox chkBlank = new CheckBox { Text = "忽略空格", AutoSize = true };
        private readonly CheckBox chkBreakLine = new CheckBox { Text = "忽略换行", AutoSize = true };
        private readonly CheckBox chkHtml = new CheckBox { Text = "忽略HTML", AutoSize = true };

        public EditDescriptionForm(List<int> ids, int sysId)
        {
            Text = "批量修改描述";
            Width = 1100;
            Height = 640;
            StartPosition = FormStartPosition.CenterParent;
            // One controller loads the entities, then a second is built over that same list to
            // edit it.
            list = new EditDescriptionController().GetEditContentList(ids, sysId);
            controller = new EditDescriptionController(list);
            // The presenter gets this view and the product ids.
            presenter = new EditDescriptionViewPresenter(this, ids);

            FlowLayoutPanel find = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            find.Controls.Add(new Label { Text = "查找", AutoSize = true });
            find.Controls.Add(txtFind);
            find.Controls.Add(new Label { Text = "替换为", AutoSize = true });
            find.Controls.Add(txtReplace);
            find.Controls.AddRange(new Control[] { chkCase, chkBSD, chkBlank, chkBreakLine, chkHtml });
            find.Controls.Add(U.NewButton("查找", Find));
            find.Controls.Add(U.NewButton("替换", Replace));
            find.Controls.Add(U.NewButton("删除此前内容", () => Cut(true)));
            find.Controls.Add(U.NewButton("删除此后内容", () => Cut(false)));
            FlowLayoutPanel more = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            more.Controls.Add(new Label { Text = "加在开头", AutoSize = true });
            more.Controls.Add(txtHead);
            more.Controls.Add(new Label { Text = "加在结尾", AutoSize = true });
            more.Controls.Add(txtFoot);
            more.Controls.Add(U.NewButton("加头尾", () => { controller.ExeAddHeadFood(txtHead.Text, txtFoot.Text); FromController("TmpDescription"); }));
            more.Controls.Add(U.NewButton("替换为整个描述", () => { controller.ExeNewDescription(txtReplace.Text); FromController("TmpDescription"); }));
            more.Controls.Add(U.NewButton("重置", Reset));
            more.Controls.Add(U.NewButton("保存", Save));

            grid.SelectionChanged += (s, e) => ShowPreview();
            Controls.Add(grid);
            Controls.Add(browser);
            Controls.Add(txtPreview);
            Controls.Add(more);
            Controls.Add(find);
            browser.DocumentCompleted += (s, e) => FormatDescriptions();
            // Navigating to about:blank gives the browser a document; its completion triggers
            // FormatDescriptions.
            Load += (s, e) => browser.Navigate("about:blank");
        }

        public void SetProductList(List<EditDescriptionDTO> list)
        {
            dtos = list;
            binding.DataSource = dtos;
            // DataSource is cleared first so the grid rebuilds from the new list.
            grid.DataSource = null;
            grid.DataSource = binding;
        }

        /// <summary>
        /// Lets the browser rewrite each description into its own form (contentFormat), which the
        /// search also looks in; skipped where the browser has no document (under Mono).
        /// </summary>
        private void FormatDescriptions()
        {
            if (browser.Document == null || browser.Document.Body == null) return;
            batchController.ExcCode = "wb_DocumentCompleted";
            // The list and the browser body go to the step as one argument array.
            batchController.BeginExc(new object[] { list, browser.Document.Body });
        }

        private void Find()
        {
            if (chkHtml.Checked)
            {
                presenter.FindAndReplace(chkCase.Checked, chkBSD.Checked, chkBlank.Checked, chkBreakLine.Checked, true, txtFind.Text);
                // The presenter changed dtos in place, so only the grid needs refreshing.
                binding.ResetBindings(false);
                return;
            }
            // The search text in HTML form: encoded, CRLF as <br>, spaces as &nbsp;, e.g. "a b"
            // becomes "a&nbsp;b" and "x<y" becomes "x&lt;y"; the raw and HTML forms are both
            // passed.
            string formatted = WebUtility.HtmlEncode(txtFind.Text).Replace("\r\n", "<br>").Replace(" ", "&nbsp;");
            controller.FindAndReplace(chkCase.Checked, chkBSD.Checked, chkBlank.Checked, chkBreakLine.Checked, txtFind.Text, formatted);
            // The controller writes its matches into each entity's "matchinfo".
            FromController("matchinfo");
        }

        private void Replace()
        {
            if (chkHtml.Checked)
            {
                presenter.ExeFindReplace(chkCase.Checked, chkBSD.Checked, chkBlank.Checked, chkBreakLine.Checked, true, txtFind.Text, txtReplace.Text);
                binding.ResetBindings(false);
                return;
            }
            controller.ExeFindReplace(chkCase.Checked, chkBSD.Checked, chkBlank.Checked, chkBreakLine.Checked, txtFind.Text, txtReplace.Text);
            FromController("TmpDescription");
        }

        private void Cut(bool cutHead)
        {
            if (chkHtml.Checked)
            {
                presenter.ExeCutHeadFood(chkCase.Checked, chkBSD.Checked, chkBlank.Checked, chkBreakLine.Checked, true, txtFind.Text, cutHead);
                binding.ResetBindings(false);
                return;
            }
            controller.ExeCutHeadFood(chkCase.Checked, chkBSD.Checked, chkBlank.Checked, chkBreakLine.Checked, txtFind.Text, cutHead);
            FromController("TmpDescription");
        }

        private void Reset()
        {
            // Both copies are reset, so neither keeps pending edits.
            controller.ResetDesc();
            presenter.ResetDesc();
            binding.ResetBindings(false);
        }

        /// <summary>
        /// Puts what the controller just wrote into the presenter's list, which the grid shows and
        /// the presenter saves.
        /// </summary>
        private void FromController(string field)
        {
            foreach (EditDescriptionDTO dto in dtos)
            {
                // Matched by id; a DTO with no matching entity keeps its values.
                EntityCustom ent = list.FirstOrDefault(e => e.GetInt("id") == dto.Id);
                if (ent == null) continue;
                // Any field other than "matchinfo" goes to TmpDescription; callers pass
                // "TmpDescription".
                if (field == "matchinfo") dto.MatchInfo = ent.GetString(field);
                else dto.TmpDescription = ent.GetString(field);
            }
            binding.ResetBindings(false);
        }

        private void ShowPreview()
        {
            EditDescriptionDTO dto = binding.Current as EditDescriptionDTO;
            if (dto == null) return;
            // The pending new text is shown if any, else the current description.
            txtPreview.Text = string.IsNullOrEmpty(dto.TmpDescription) ? dto.Description : dto.TmpDescription;
            // The same text is rendered as HTML in the browser when it has a body.
            if (browser.Document != null && browser.Document.Body != null) browser.Document.Body.InnerHtml = txtPreview.Text;
        }

        /// <summary>
        /// Saves the new descriptions with progress; the products that failed turn red.
        /// </summary>
        private void Save()
        {
            presenter.ExcCode = "save_description";
            presenter.ExcName = "保存描述";
            presenter.ExcText = "正在保存描述...";
            presenter.CurProgress = 0;
            // One progress step per product.
            presenter.MaxProgress = dtos.Count;
            ExcResult r = ProgressForm.Run(this, presenter, new object[] { dtos });
            foreach (EntityCustom ent in list)
            {
                EditDescriptionDTO dto = dtos.FirstOrDefault(d => d.Id == ent.GetInt("id"));
                // Copies each DTO's Description into its entity, so later controller edits start
                // from the saved text.
                if (dto != null) ent["content"] = dto.Description;
            }
            // Clears the controller's temporary edits after saving.
            controller.ResetDesc();
            binding.ResetBindings(false);
            foreach (DataGridViewRow row in grid.Rows)
            {
                // ResultList is checked against each row's bound DTO object, by reference.
                row.DefaultCellStyle.ForeColor = r.ResultList.Contains(row.DataBoundItem) ? Color.Red : grid.DefaultCellStyle.ForeColor;
            }
            // On failure the exception's message is shown.
            MessageBox.Show(this, r.ExcSuc ? "描述已保存" : r.Ex.Message, Text);
        }
    }
}
