/*
 * Creates or edits a complaint for an order. The constructor sends three load calls to the
 * presenter, and the presenter reports back through Initial (the complaint types and the DTO),
 * AfterLoad (the order and any saved complaint) and DisplayProduct (the order's products). The DTO
 * set in Initial is shared by every later step. Save fills in the type, the platform value and the
 * content, then commits, and AfterCommit reports the result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonUtil;
using DataUtil;
using NetShopClientDTO;
using NetShopClientIView;
using NetShopClientPresenter;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// Files a complaint about an order, with the order's products beside it.
    /// </summary>
    public class ComplainForm : Form, IComplainView
    {
        private readonly ComplainPresenter presenter;
        /// <summary>
        /// Kept so Save can look up the platform id of the shop.
        /// </summary>
        private readonly int shopId;
        private readonly Label lblInfo = new Label { Dock = DockStyle.Top, Height = 40 };
        private readonly ComboBox cboType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly TextBox txtContent = new TextBox { Dock = DockStyle.Top, Multiline = true, Height = 90 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        private readonly CheckBox chkUpload = new CheckBox { Text = "保存后上传到网店", AutoSize = true, Checked = true };
        private ComplainDTO dto;

        public ComplainForm(int shopId, int orderId)
        {
            this.shopId = shopId;
            presenter = new ComplainPresenter(this);
            Text = "投诉";
            Width = 640;
            Height = 440;
            StartPosition = FormStartPosition.CenterParent;
            Button btnSave = new Button { Text = "保存", AutoSize = true };
            btnSave.Click += (s, e) => Save();
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "投诉类型", AutoSize = true }, cboType, new Label { Text = "投诉内容：", AutoSize = true } });
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.AddRange(new Control[] { chkUpload, btnSave });
            // The arguments are pairs: a column name followed by its header text.
            GridHeaders.Apply(grid, "productName", "商品", "productSellProperty", "属性", "price", "单价", "nums", "数量", "curTotalPrice", "实收款");
            Controls.Add(grid);
            Controls.Add(txtContent);
            Controls.Add(top);
            Controls.Add(lblInfo);
            Controls.Add(bottom);
            // The lines after this use dto, and only Initial assigns it, so this call must have
            // reached Initial before they run.
            presenter.OnLoad(shopId, orderId);
            dto.ShopId = shopId;
            dto.OrderId = orderId;
            // Asks for the order and any saved complaint, which AfterLoad shows.
            presenter.OnLoad(dto);
            presenter.OnDisplayProduct(dto);
        }

        public void Initial(DataTable dtComplainType, ComplainDTO dto, Exception ex)
        {
            this.dto = dto;
            if (ex != null) MessageBox.Show(this, "获取投诉原因出现异常：" + ex.Message);
            // Without complaint types, the combo stays empty.
            if (dtComplainType == null) return;
            U.Bind(cboType, dtComplainType, "name", "value");
        }

        public void AfterLoad(ComplainDTO dto, Exception ex)
        {
            if (ex != null)
            {
                MessageBox.Show(this, "获取投诉信息出现异常：" + ex.Message);
                return;
            }
            // A ComplainId above 0 means an earlier complaint was found, and the label says it can
            // still be changed.
            lblInfo.Text = "订单：" + dto.OrderCode + "  买家：" + dto.BuyerNick + (dto.ComplainId > 0 ? "  （未上传的投诉，可修改）" : "");
            // Only a stored type above 0 is preselected. The value is set as a string.
            if (dto.ComplainTypeId > 0) cboType.SelectedValue = dto.ComplainTypeId.ToString();
            txtContent.Text = dto.Content;
        }

        public void DisplayProduct(IList<EntityCustom> products)
        {
            DataTable dt = new DataTable();
            foreach (string c in new[] { "productName", "productSellProperty", "price", "nums", "curTotalPrice" }) dt.Columns.Add(c);
            // Each column is filled from the entity field of the same name, read as a string.
            foreach (EntityCustom e in products) dt.Rows.Add(dt.Columns.Cast<DataColumn>().Select(c => (object)e.GetString(c.ColumnName)).ToArray());
            grid.DataSource = dt;
        }

        private void Save()
        {
            dto.ComplainTypeId = DataConvert.ToInt(cboType.SelectedValue);
            // The platform's own complaint value is looked up from the chosen type and the
            // platform of this shop.
            dto.SysComplainValue = presenter.GetSysComplainValue(dto.ComplainTypeId, presenter.GetSysIdByShopId(shopId));
            dto.Content = txtContent.Text;
            presenter.OnCommit(dto, chkUpload.Checked);
        }

        public void AfterCommit(Exception ex, bool suc)
        {
            if (ex != null) MessageBox.Show(this, "保存投诉失败：" + ex.Message);
            else if (!suc) MessageBox.Show(this, "请选择投诉类型并填写投诉内容");
            else
            {
                // The message depends on whether upload was chosen. The form closes only on
                // success.
                MessageBox.Show(this, chkUpload.Checked ? "投诉已保存，并加入上传任务" : "投诉已保存");
                Close();
            }
        }
    }
}
