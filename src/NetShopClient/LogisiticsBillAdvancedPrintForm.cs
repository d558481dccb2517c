/*
 * Prints one courier bill with a chosen template. Both public constructors first ask the presenter
 * for the template list; the bill-id path then binds the bill directly, while the order path first
 * asks for a bill for that order and binds the id returned in AfterAddNewLogisticsBill.
 * AfterBindData keeps the bill, picks a template and requests the sender address, whose answer
 * sets the sender and refreshes the info label. Preview asks for the chosen template's layout and
 * builds the print document from bill, template and sender; Save writes the waybill number and
 * template back and marks the bill printed.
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
using NetShopClientIView;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Prints a courier bill with the sender address, the goods text settings and the static texts
    /// of the template shown. Opened for an order, it first gives the order its courier bill (a new
    /// one, or the one it has).
    /// </summary>
    public class LogisiticsBillAdvancedPrintForm : Form, ILogisticsBillAdvancedPrintView
    {
        /// <summary>
        /// Used directly for lookups that return at once (ship company by order, label settings,
        /// static entries), beside the presenter's callbacks.
        /// </summary>
        private readonly LogisiticsBillAdvancedPrintController controller = new LogisiticsBillAdvancedPrintController();
        private readonly LogisiticsBillAdvancedPrintPresenter presenter;
        private readonly ComboBox cboTemplate = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly TextBox txtNo = new TextBox { Width = 150 };
        private readonly Label lblInfo = new Label { Dock = DockStyle.Top, Height = 40 };
        private readonly PrintPreviewControl preview = new PrintPreviewControl { Dock = DockStyle.Fill, Zoom = 0.6 };
        /// <summary>
        /// Holds only templates with IsShow; the combo box is bound to this list, so its
        /// SelectedItem is one of these entries.
        /// </summary>
        private List<NetShopClientDTO.LogisticsTemplateDTO> templates = new List<NetShopClientDTO.LogisticsTemplateDTO>();
        private Entity bill;
        private DeliveryAddressDTO sender;

        /// <summary>
        /// Private: each public constructor chains here and adds only its own Load step.
        /// </summary>
        private LogisiticsBillAdvancedPrintForm()
        {
            presenter = new LogisiticsBillAdvancedPrintPresenter(this);
            Text = "高级打印快递单";
            Width = 900;
            Height = 640;
            StartPosition = FormStartPosition.CenterParent;
            Button btnPreview = new Button { Text = "预览", AutoSize = true };
            Button btnSave = new Button { Text = "保存运单号（已打印）", AutoSize = true };
            // A layout is requested only when a template is selected, and it is requested by the
            // template's name.
            btnPreview.Click += (s, e) => { if (cboTemplate.SelectedItem != null) presenter.OnGetLogisticsTemplate(((LogisticsTemplateDTO)cboTemplate.SelectedItem).Name); };
            btnSave.Click += (s, e) => Save();
            cboTemplate.SelectedIndexChanged += (s, e) => ShowTemplateInfo();
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            // Print passes the preview's current document, which only AfterGetLogisticsTemplate
            // sets.
            top.Controls.AddRange(new Control[] { new Label { Text = "模板", AutoSize = true }, cboTemplate, btnPreview, U.NewButton("打印", () => U.Print(this, preview.Document)), new Label { Text = "运单号", AutoSize = true }, txtNo, btnSave });
            Controls.Add(preview);
            Controls.Add(lblInfo);
            Controls.Add(top);
        }

        /// <summary>
        /// The screen of a courier bill.
        /// </summary>
        public LogisiticsBillAdvancedPrintForm(int billId) : this()
        {
            Load += (s, e) =>
            {
                // The template list is asked for before the bill; AfterBindData chooses from
                // whatever list is held when it runs.
                presenter.OnGetLgstTmpDTO();
                presenter.OnBindData(billId);
            };
        }

        /// <summary>
        /// The screen of an order's courier bill.
        /// </summary>
        public LogisiticsBillAdvancedPrintForm(DataRow order) : this()
        {
            Load += (s, e) =>
            {
                presenter.OnGetLgstTmpDTO();
                presenter.OnAddNewLogisticsBill(new NetShopClientDTO.LogisiticsBillDetailDTO { OrderId = DataConvert.ToInt(order["id"]) });
            };
        }

        public void AfterAddNewLogisticsBill(string billId, int type)
        {
            // Type 0 means failure, and billId then carries the error text; any other type means
            // billId is the bill's id as a string.
            if (type == 0)
            {
                MessageBox.Show(this, "新建快递单时出错：" + billId);
                return;
            }
            presenter.OnBindData(DataConvert.ToInt(billId));
        }

        public void AfterLoadTmp(List<NetShopClientDTO.LogisticsTemplateDTO> lgstTmpDTOList, Exception ex)
        {
            if (ex != null) MessageBox.Show(this, "获取模板列表出现异常：" + ex.Message);
            // A null list becomes empty and hidden templates are dropped; DisplayMember is set
            // before DataSource so items show by Name.
            templates = (lgstTmpDTOList ?? new List<NetShopClientDTO.LogisticsTemplateDTO>()).Where(t => t.IsShow).ToList();
            cboTemplate.DisplayMember = "Name";
            cboTemplate.DataSource = templates;
        }

        public void AfterBindData(Entity et, Exception ex)
        {
            if (ex != null || et == null)
            {
                MessageBox.Show(this, "绑定快递单详细信息时出错" + (ex == null ? "" : "：" + ex.Message));
                return;
            }
            bill = et;
            Text = "高级打印快递单 " + bill.GetString("orderCode") + " " + bill.GetString("receiverName");
            txtNo.Text = bill.GetString("logisticsNo");
            // The bill's own company wins; when it has none (0 or less) the company of its order
            // is looked up.
            int companyId = bill.GetInt("shipCompanyId") > 0 ? bill.GetInt("shipCompanyId") : controller.GetShipCompanyIdByOrderId(bill.GetInt("bill_order_id"));
            // The template falls back three ways: the bill's saved template id, then the first
            // template of the bill's company, then the first template of all. For example, a bill
            // with template 0 and company 5 gets the first template whose ShipCompanyId is 5.
            cboTemplate.SelectedItem = templates.FirstOrDefault(t => t.LogisticsId == bill.GetInt("shipTemplateId"))
                ?? templates.FirstOrDefault(t => t.ShipCompanyId == companyId) ?? templates.FirstOrDefault();
            // Setting SelectedItem above already refreshed the info without a sender; it is shown
            // again once AfterGetDeliveryAddress has the address.
            presenter.OnGetDeliveryAddress(bill.GetString("deliveryAddressId"), bill.GetString("shopId"));
        }

        public void AfterGetDeliveryAddress(DataTable dt, Exception ex)
        {
            // Only the first row's id is used to fetch the full address; a null or empty table
            // leaves no sender.
            sender = dt == null || dt.Rows.Count == 0 ? null : new DeliveryAndLogisticsPrintController().GetDeliveryAddressDto(DataConvert.ToInt(dt.Rows[0]["id"]));
            ShowTemplateInfo();
        }

        /// <summary>
        /// The sender, which parts of the goods the template prints, and its static texts.
        /// </summary>
        private void ShowTemplateInfo()
        {
            LogisticsTemplateDTO template = cboTemplate.SelectedItem as LogisticsTemplateDTO;
            string info = "发货人：" + (sender == null ? "未设置发货地址" : sender.Contact + " " + sender.Address + sender.StreetAddress);
            if (template != null)
            {
                LoginsiticsLabelShowDTO show = controller.LableGetShow(template.LogisticsId);
                // Lists the goods parts flagged to print, then the remarks of the template's
                // static entries whose name starts with 直接打印, joined with " / ".
                info += Environment.NewLine + "商品信息：" + (show.proNameIsShow ? "名称 " : "") + (show.proShortNameIsShow ? "简称 " : "") + (show.proCodeIsShow ? "编码 " : "")
                    + (show.ProSellPropertyIsShow ? "属性 " : "") + (show.proNumsIsShow ? "数量 " : "") + "   直接打印："
                    + string.Join(" / ", controller.GetTemplateStaticInfos(template.LogisticsId).Rows.Cast<DataRow>()
                        .Where(r => DataConvert.ToString(r["name"]).StartsWith("直接打印")).Select(r => DataConvert.ToString(r["remark"])));
            }
            lblInfo.Text = info;
        }

        public void AfterGetLogisticsTemplate(DataSet ds, Exception ex)
        {
            LogisticsTemplateDTO template = cboTemplate.SelectedItem as LogisticsTemplateDTO;
            // A preview needs a bill, a template and no error; of these, only an error is
            // reported.
            if (ex != null || bill == null || template == null)
            {
                if (ex != null) MessageBox.Show(this, "获取快递单模板信息出错：" + ex.Message);
                return;
            }
            preview.Document = BillLabels.Document(BillLabels.Of(bill, template, sender), ds);
            // InvalidatePreview makes the control render the new document.
            preview.InvalidatePreview();
        }

        private void Save()
        {
            if (bill == null) return;
            LogisticsTemplateDTO template = cboTemplate.SelectedItem as LogisticsTemplateDTO;
            // Starts from the bound bill's fields; when no template is selected the bill's own
            // template id is kept.
            NetShopClientDTO.LogisiticsBillDetailDTO dto = BillLabels.Dto<NetShopClientDTO.LogisiticsBillDetailDTO>(bill);
            dto.LogisticsNo = txtNo.Text.Trim();
            dto.ShipTemplateId = template == null ? dto.ShipTemplateId : template.LogisticsId;
            dto.IsPrint = true;
            presenter.OnEditLogisticsDetail(dto);
        }

        public void AfterEditLogisticsDetail(Exception ex)
        {
            // Closes only after a successful save.
            if (ex != null) MessageBox.Show(this, "编辑快递单详情出现异常：" + ex.Message);
            else Close();
        }
    }
}
