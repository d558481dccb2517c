/*
 * Loads the user's courier templates and the bill on Load, then picks a default template for the
 * bill. Preview fetches the chosen template's layout and builds a print document from the bill,
 * which the print button prints from the preview control. Save turns the bill into a detail DTO
 * with the trimmed waybill number, the chosen template and the printed flag, and closes the form
 * only when the edit reports no exception. Preview and Save do nothing until Load has set the
 * bill.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Prints a courier bill through a template of the user: the print preview of its label, and
    /// its waybill number saved with the bill marked printed.
    /// </summary>
    public class LogisiticsBillPrintForm : Form
    {
        private readonly LogisiticsBillPrintController controller = new LogisiticsBillPrintController();
        private readonly int billId;
        private readonly ComboBox cboTemplate = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly TextBox txtNo = new TextBox { Width = 150 };
        private readonly PrintPreviewControl preview = new PrintPreviewControl { Dock = DockStyle.Fill, Zoom = 0.6 };
        /// <summary>
        /// Set only through the controller in OnFormLoad; while it is null, Preview and Save return
        /// at once.
        /// </summary>
        private Entity bill;

        public LogisiticsBillPrintForm(int billId)
        {
            this.billId = billId;
            Text = "打印快递单";
            Width = 900;
            Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            Button btnPreview = new Button { Text = "预览", AutoSize = true };
            Button btnSave = new Button { Text = "保存运单号（已打印）", AutoSize = true };
            btnPreview.Click += (s, e) => Preview();
            btnSave.Click += (s, e) => Save();
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "模板", AutoSize = true }, cboTemplate, btnPreview, U.NewButton("打印", () => U.Print(this, preview.Document)), new Label { Text = "运单号", AutoSize = true }, txtNo, btnSave });
            Controls.Add(preview);
            Controls.Add(top);
            Load += (s, e) => OnFormLoad();
        }

        private void OnFormLoad()
        {
            Exception ex = null;
            List<LogisticsTemplateDTO> templates = new List<LogisticsTemplateDTO>();
            // The single check below reads ex once, after both loads have run.
            controller.OnGetLgstTmpDTO(ref templates, ref ex);
            controller.OnBindData(billId, ref bill, ref ex);
            // On an error or a missing bill the template list stays unbound, and the exception
            // text is added to the message only when there is one.
            if (ex != null || bill == null)
            {
                MessageBox.Show(this, "绑定快递单详细信息时出错" + (ex == null ? "" : "：" + ex.Message));
                return;
            }
            Text = "打印快递单 " + bill.GetString("orderCode") + " " + bill.GetString("receiverName");
            cboTemplate.DisplayMember = "Name";
            cboTemplate.DataSource = templates;
            // The fallback is the bill's own template, then the first template of its courier
            // company, then the first in the list. Example: shipTemplateId 7 has no match and
            // shipCompanyId 3 has one, so the first template with ShipCompanyId 3 is picked; an
            // empty list gives null.
            cboTemplate.SelectedItem = templates.FirstOrDefault(t => t.LogisticsId == bill.GetInt("shipTemplateId"))
                ?? templates.FirstOrDefault(t => t.ShipCompanyId == bill.GetInt("shipCompanyId")) ?? templates.FirstOrDefault();
            txtNo.Text = bill.GetString("logisticsNo");
        }

        private void Preview()
        {
            LogisticsTemplateDTO template = cboTemplate.SelectedItem as LogisticsTemplateDTO;
            if (bill == null || template == null) return;
            Exception ex = null;
            DataSet layout = null;
            // The layout is looked up by the template's name, not its id.
            controller.OnGetLogisticsTemplate(template.Name, ref layout, ref ex);
            if (ex != null)
            {
                MessageBox.Show(this, "获取快递单模板信息出错：" + ex.Message);
                return;
            }
            // The labels come from the bill, the template and the sender taken from the bill, and
            // are then laid out by the fetched layout; InvalidatePreview redraws for the new
            // document.
            preview.Document = BillLabels.Document(BillLabels.Of(bill, template, BillLabels.Sender(bill)), layout);
            preview.InvalidatePreview();
        }

        private void Save()
        {
            if (bill == null) return;
            LogisticsTemplateDTO template = cboTemplate.SelectedItem as LogisticsTemplateDTO;
            // The DTO starts from the loaded bill, and only the number, template and printed flag
            // are changed below.
            LogisiticsBillDetailDTO dto = BillLabels.Dto<LogisiticsBillDetailDTO>(bill);
            dto.LogisticsNo = txtNo.Text.Trim();
            // With no template selected, the bill keeps the template id it was loaded with.
            dto.ShipTemplateId = template == null ? dto.ShipTemplateId : template.LogisticsId;
            dto.IsPrint = true;
            Exception ex = null;
            controller.OnEditLogisticsDetail(dto, ref ex);
            // On failure the form stays open so the user can save again.
            if (ex != null) MessageBox.Show(this, "编辑快递单详情出现异常：" + ex.Message);
            else Close();
        }
    }
}
