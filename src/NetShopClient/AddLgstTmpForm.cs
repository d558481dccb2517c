/*
 * A dialog that creates a courier-bill template through AddLgstTmpController. On load it binds the
 * courier companies returned by OnLoad and lists the names of the templates already there. Picking
 * a company shows that company's logisticsNoRule text. Committing fills a fresh AddLgstTmpDTO with
 * the name, company id and show flag. On success the new id is put in AddedId and the dialog
 * returns DialogResult.OK.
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
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Adds a courier-bill template: a name and a courier company, whose system template it copies.
    /// The templates there are already are listed beside.
    /// </summary>
    public class AddLgstTmpForm : Form
    {
        private readonly AddLgstTmpController controller = new AddLgstTmpController();
        private readonly ComboBox cboCompany = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly TextBox txtName = new TextBox { Width = 160 };
        private readonly CheckBox chkShow = new CheckBox { Text = "显示", AutoSize = true, Checked = true };
        private readonly Label lblRule = new Label { AutoSize = true };
        private readonly ListBox lstTemplates = new ListBox { Dock = DockStyle.Fill };

        public AddLgstTmpForm()
        {
            Text = "新建快递单模板";
            Width = 520;
            Height = 360;
            StartPosition = FormStartPosition.CenterParent;
            Button btnOk = new Button { Text = "确定", AutoSize = true };
            btnOk.Click += (s, e) => Commit();
            cboCompany.SelectedIndexChanged += (s, e) =>
            {
                // When the controller finds no company for the id, it returns null and the rule
                // label is cleared.
                Entity company = controller.GetShipCompanyEnt(DataConvert.ToInt(cboCompany.SelectedValue));
                lblRule.Text = company == null ? "" : "运单号规则：" + company.GetString("logisticsNoRule");
            };
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "名称", AutoSize = true }, txtName, new Label { Text = "快递公司", AutoSize = true }, cboCompany,
                lblRule, chkShow, btnOk, new Label { Text = "已有模板：", AutoSize = true } });
            // The fill-docked list is added before the top-docked panel. Docking then gives the
            // panel the top edge first, and the list takes the rest.
            Controls.Add(lstTemplates);
            Controls.Add(top);
            Load += (s, e) => OnFormLoad();
        }

        /// <summary>
        /// The id of the template added.
        /// </summary>
        public int AddedId { get; private set; }

        private void OnFormLoad()
        {
            DataTable companies;
            // An error from OnLoad is shown, but the form still binds whatever company table came
            // back.
            Exception ex = controller.OnLoad(new AddLgstTmpDTO(), out companies);
            if (ex != null) MessageBox.Show(this, "加载快递公司出错：" + ex.Message);
            U.Bind(cboCompany, companies, "name", "id");
            // The error from GetTmpName is put in ex and is not shown. A null list just leaves the
            // template list empty.
            List<LogisticsTemplateDTO> list = controller.GetTmpName(out ex);
            if (list != null) lstTemplates.Items.AddRange(list.Select(t => (object)t.Name).ToArray());
        }

        private void Commit()
        {
            AddLgstTmpDTO dto = new AddLgstTmpDTO();
            dto.LogisticsTemplateDTO.Name = txtName.Text;
            dto.LogisticsTemplateDTO.ShipCompanyId = DataConvert.ToInt(cboCompany.SelectedValue);
            dto.LogisticsTemplateDTO.IsShow = chkShow.Checked;
            Exception ex;
            dto = controller.OnCommit(dto, out ex);
            // On failure the dialog stays open with its entries, so the user can change them and
            // retry.
            if (ex != null)
            {
                MessageBox.Show(this, "保存模板失败：" + ex.Message);
                return;
            }
            // The id is read from the DTO that OnCommit returned, not from the one built above.
            AddedId = dto.LogisticsTemplateDTO.LogisticsId;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
