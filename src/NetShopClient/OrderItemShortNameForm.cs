/*
 * Lists, adds, edits and deletes product short names per shop. The shop list and the two text
 * boxes serve both as query filters and as the edit fields. Choosing a grid row copies its values
 * into them and records its id, while New clears the boxes and the id. Save and Delete then act on
 * that id and query again.
 */
using System.Data;
using System.Windows.Forms;
using CommonUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using U = NetShop.Client.View.PlatformFormUtil;

namespace NetShop.Client.View
{
    /// <summary>
    /// The short names printed on courier bills for the products of the user's shops.
    /// </summary>
    public class OrderItemShortNameForm : Form
    {
        private readonly OrderItemShortNameController controller = new OrderItemShortNameController();
        private readonly ComboBox cboShop = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };
        private readonly TextBox txtShortName = new TextBox { Width = 100 };
        private readonly TextBox txtItemName = new TextBox { Width = 200 };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
        /// <summary>
        /// Id of the entry being edited; 0 means a new entry, set by New and after a delete.
        /// </summary>
        private int editId;

        public OrderItemShortNameForm()
        {
            Text = "商品简称";
            Width = 760;
            Height = 460;
            StartPosition = FormStartPosition.CenterParent;
            Button btnQuery = new Button { Text = "查询", AutoSize = true };
            Button btnNew = new Button { Text = "新增", AutoSize = true };
            Button btnSave = new Button { Text = "保存", AutoSize = true };
            Button btnDelete = new Button { Text = "删除", AutoSize = true };
            btnQuery.Click += (s, e) => Bind();
            btnNew.Click += (s, e) => { editId = 0; txtShortName.Text = txtItemName.Text = ""; };
            btnSave.Click += (s, e) => Save();
            btnDelete.Click += (s, e) => Delete();
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { new Label { Text = "店铺", AutoSize = true }, cboShop, new Label { Text = "简称", AutoSize = true }, txtShortName,
                new Label { Text = "商品名称", AutoSize = true }, txtItemName, btnQuery, btnNew, btnSave, btnDelete });
            grid.SelectionChanged += (s, e) =>
            {
                if (grid.CurrentRow == null) return;
                DataRow row = ((DataRowView)grid.CurrentRow.DataBoundItem).Row;
                editId = DataConvert.ToInt(row["id"]);
                txtShortName.Text = DataConvert.ToString(row["shortName"]);
                txtItemName.Text = DataConvert.ToString(row["itemName"]);
                // Sets the shop list to the row's shop by value, so that shop is also the filter
                // of the next query.
                cboShop.SelectedValue = row["shopId"];
            };
            Controls.Add(grid);
            Controls.Add(top);
            // The shop list is bound in the constructor, before Load runs the first query with its
            // selection.
            U.Bind(cboShop, controller.GetAllShopInfo(), "name", "id");
            Load += (s, e) => Bind();
        }

        private void Bind()
        {
            controller.ExcCode = "GetBindingGrid";
            controller.ExcText = "正在查询商品简称...";
            // The filters are the short name text, the item name text and the selected shop id, in
            // that order. The grid is replaced only when the query succeeds.
            NetShop.Common.ExcResult result = ProgressForm.Run(this, controller, new object[] { txtShortName.Text, txtItemName.Text, cboShop.SelectedValue });
            if (result.ExcSuc) grid.DataSource = (DataTable)result.ResultList[0];
            else MessageBox.Show(this, "查询失败：" + result.Ex.Message);
        }

        private void Save()
        {
            // All three fields are required. Names are trimmed before the check and before saving,
            // so spaces alone count as empty.
            if (cboShop.SelectedValue == null || txtItemName.Text.Trim().Length == 0 || txtShortName.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "请选择店铺并填写商品名称和简称");
                return;
            }
            // With editId 0 the entry is new; otherwise the entry with that id is updated.
            controller.SaveOrUpdateItemShortName(new OrderItemShortNameDTO { Id = editId, ShopId = DataConvert.ToInt(cboShop.SelectedValue), ItemName = txtItemName.Text.Trim(), ShortName = txtShortName.Text.Trim() });
            // The boxes are cleared before the query, so it lists every short name of the chosen
            // shop rather than only the one just saved.
            txtShortName.Text = txtItemName.Text = "";
            Bind();
        }

        private void Delete()
        {
            // Nothing is deleted until a row has been chosen.
            if (editId == 0) return;
            if (!controller.DelItemShortName(editId)) MessageBox.Show(this, "删除失败");
            // Reset even when the delete failed, so the next save makes a new entry.
            editId = 0;
            txtShortName.Text = txtItemName.Text = "";
            Bind();
        }
    }
}
